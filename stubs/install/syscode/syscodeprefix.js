let ewOut = ""; // output of <name>(<parm>)
