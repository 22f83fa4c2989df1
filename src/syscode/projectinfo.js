<%
// Project name, then one line per table: its name and its field names
ewOut += "Project: " + PROJ.ProjVar + "\r\n";
((DB && DB._Tables) || []).forEach(function (tbl) {
	var fields = (tbl._Fields || []).map(function (fld) { return fld.FldName; });
	ewOut += tbl.TblName + ": " + fields.join(", ") + "\r\n";
});
%>