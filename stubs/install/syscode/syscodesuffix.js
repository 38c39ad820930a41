// Fire event for User Code
let args = { name: "{FunctionName}", code: ewOut };
if (global.usercode && typeof usercode["{FunctionName}"] == "function")
	usercode["{FunctionName}"](args);
return args.code;
