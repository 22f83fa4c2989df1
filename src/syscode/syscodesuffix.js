// Fire event for User Code (a listener may change args.code)
var args = { name: "{FunctionName}", code: ewOut };
ewEvent.emit("SystemFunction", args);
return args.code;
