<html><body><p>Visitors online.</p></body></html>
