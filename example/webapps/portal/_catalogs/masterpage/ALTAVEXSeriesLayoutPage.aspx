<%@ Page Language="C#" %>
<!-- The series layout page the Create Series page copies for each new series. -->
<html>
<head><title>Series</title></head>
<body>
    <h1>Series</h1>
    <p>The episodes of this series are listed in the series library.</p>
</body>
</html>
