<html><head><title>Card Test Certificate</title></head><body><table width="100%">
<tr>
<!--Errors-->
</tr><tr>
<!--Suppression-->
</tr><tr>
<!--Warnings-->
</tr>
</table></body></html>
