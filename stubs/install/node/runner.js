// Stand-in for the product's Node.js module, which the host's installer lays down as
// node/node_modules/<product>/<product>.js (the name is taken from the product at install).
// Usage: node <module> <project json> [function]
// Loads the project script that generation wrote next to the project JSON in the cache folder
// (same base name, ".js"). It sets up the globals (project, database, controls, system module,
// user code) and exports the generation list. With a function name, writes what that global
// function returns to <json base>_<function>.txt in the cache folder (and prints it); otherwise
// runs the list, each entry writing one file through generateFile.
"use strict";
const fs = require("fs"), path = require("path");
const local = p => p.replace(/\\/g, "/"); // the generator writes Windows separators
const jsonFile = path.resolve(local(process.argv[2]));
const base = path.join(path.dirname(jsonFile), path.basename(jsonFile, ".json"));

// Runs a compiled template with its table, chart or field current and writes the result
global.generateFile = function (dest, fileName, template, ctrlId, tblName, name, skipHeaderFooter) {
	global.CURRENT = { ctrlId: ctrlId, tblName: tblName, name: name, skipHeaderFooter: !!skipHeaderFooter };
	const text = template();
	if (text === null || text === undefined)
		throw new Error("Template " + ctrlId + " gave no output for " + fileName);
	dest = local(dest);
	fs.mkdirSync(path.dirname(dest), { recursive: true });
	fs.writeFileSync(dest, text);
	console.log("Generated " + fileName);
};

const generate = require(base + ".js"), fn = process.argv[3];
if (fn) {
	const text = String(global[fn]());
	fs.writeFileSync(base + "_" + fn.replace(/\./g, "_") + ".txt", text);
	console.log(text);
} else {
	generate();
}
