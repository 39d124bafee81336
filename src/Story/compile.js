// Compiles an ink source file to the runtime JSON with inkjs's compiler.
// Usage: node src/Story/compile.js in.ink out.json
// inkjs is resolved from the repo root's node_modules (run `npm install` there first).
//
// inkjs writes every number with JSON.stringify, so a whole float such as 19.0 would come out as
// 19 and load back as an int. The unbundled compiler is used here so that its JSON writer can be
// patched to write whole floats as 19.0 (what inklecate writes); the Jint stand-in reads those
// back as floats.

"use strict";

const fs = require("fs");
const path = require("path");

const repoRoot = path.resolve(__dirname, "..", "..");
const load = (_module) => require(require.resolve(_module, { paths: [repoRoot] }));
const { Compiler, CompilerOptions } = load("inkjs/compiler/Compiler");
const { SimpleJson } = load("inkjs/engine/SimpleJson");

const FLOAT_MARK = "\u0001float:";

// Whole floats are written as a marked string, then turned into 19.0 in the final text.
const writeFloat = SimpleJson.Writer.prototype.WriteFloat;
SimpleJson.Writer.prototype.WriteFloat = function (_value)
{
    if (Number.isInteger(_value) && Math.abs(_value) < 1e15)
    {
        this.StartNewObject(false);
        this._addToCurrentObject(FLOAT_MARK + _value.toFixed(1));
        return;
    }
    writeFloat.call(this, _value);
};

function main(_argv)
{
    if (_argv.length !== 2)
    {
        console.error("usage: node src/Story/compile.js in.ink out.json");
        return 2;
    }
    const inFile = path.resolve(_argv[0]);
    const outFile = path.resolve(_argv[1]);
    const source = fs.readFileSync(inFile, "utf8").replace(/^\uFEFF/, "");

    // INCLUDE lines are read relative to the main ink file.
    const baseDir = path.dirname(inFile);
    const fileHandler =
    {
        ResolveInkFilename: (_name) => path.resolve(baseDir, _name),
        LoadInkFileContents: (_file) => fs.readFileSync(_file, "utf8").replace(/^\uFEFF/, ""),
    };
    const errors = [];
    const warnings = [];
    const options = new CompilerOptions(
        inFile, [], false,
        (_message, _type) =>
        {
            // ErrorType: 0 author, 1 warning, 2 error.
            if (_type === 2) errors.push(_message);
            else if (_type === 1) warnings.push(_message);
        },
        fileHandler);

    let story = null;
    try
    {
        story = new Compiler(source, options).Compile();
    }
    catch (e)
    {
        if (errors.length === 0) errors.push(String(e && e.message ? e.message : e));
    }
    for (const w of warnings) console.warn(w);
    if (errors.length > 0 || story === null)
    {
        for (const e of errors) console.error(e);
        console.error(`ink compile failed: ${errors.length} error(s) in ${_argv[0]}`);
        return 1;
    }
    const json = story.ToJson().replace(/"\\u0001float:(-?[0-9]+\.0)"/g, "$1");
    fs.writeFileSync(outFile, json);
    return 0;
}

process.exitCode = main(process.argv.slice(2));
