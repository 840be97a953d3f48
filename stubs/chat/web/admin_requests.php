<!-- Stand-in for the chat server's chat request frame, served by a plain static server. -->
<html><body>
<p>Chat request from a visitor.</p>
<!-- WinApp_Popup [New chat<:>http://127.0.0.1:8000/web/chat.png<:>10:42<:>Sales<:>Ann] -->
</body></html>
