<%
// Events of the generation ("BeginGenerate", "EndGenerate", "SystemFunction")
var EventEmitter = require("events");
global.ewEvent = new EventEmitter();

// Control by id (first of CONTROLS)
global.ew_GetCtrlObj = function (id) {
	return (global.CONTROLS || []).find(function (ctrl) { return ctrl.CtrlID === id; });
};

// Table by name (in DB)
global.ew_GetTblObj = function (name) {
	return ((global.DB && global.DB._Tables) || []).find(function (tbl) { return tbl.TblName === name; });
};

// Chart of a table by name
global.ew_GetChtObj = function (tbl, name) {
	return ((tbl && tbl._Charts) || []).find(function (cht) { return cht.ChartName === name; });
};

// Field of a table by name
global.ew_GetFldObj = function (tbl, name) {
	return ((tbl && tbl._Fields) || []).find(function (fld) { return fld.FldName === name; });
};
%>