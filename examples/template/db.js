// Database <%= DB.DBName %>
var tables = [<%= DB._Tables.map(function(t) { return "'" + t.TblVar + "'"; }).join(", ") %>];
