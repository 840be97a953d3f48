<html><body>
<p>Logged out.</p>
<!-- close_winapp -->
</body></html>
