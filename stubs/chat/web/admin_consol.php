<!-- Stand-in for the chat server's admin console, served by a plain static server: the
     admin_requests frame carries a chat request marker, the admin_puller frame a visitor count. -->
<html><head><title>Admin console</title></head>
<frameset rows="50%,50%">
<frame name="admin_requests" src="admin_requests.php">
<frame name="admin_puller" src="admin_puller.php?counter=3">
</frameset>
</html>
