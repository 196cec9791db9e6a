<html><body><p>forum index, café</p><img src="/logo.png"><a href="/index.php?x=1">again</a></body></html>
