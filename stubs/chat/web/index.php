<!-- Stand-in for the chat server's page after logout, served by a plain static server. -->
<html><body>
<p>Logged out.</p>
<!-- close_winapp -->
</body></html>
