<!-- Stand-in for the chat server's visitor counter frame; the count is in its URL. -->
<html><body><p>Visitors online.</p></body></html>
