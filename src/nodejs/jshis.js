// Host side of JSHIS_DLL, as the Seismap Ver.3 program loads it: the built native library
// through koffi, its twelve entry points exported as functions.
// Run as `node jshis.js <Function> [arg...]` to call one and print what it hands back.
'use strict';
const path = require('path');
const koffi = require('koffi');

const library = koffi.load(path.join(__dirname, 'build', 'JSHIS_DLL.so'));
const prototypes = [
    'const char *ConvertUtf8(const char *text)',
    'const char *Through(const char *text)',
    'int Count(const char *text)',
    'const char *GetString()',
    'const char *ParseJsonOffices(const char *json)',
    'const char *HttpRequest(const char *url)',
    'const char *HttpZENVELIAGet(const char *user, const char *password, const char *loginUrl, const char *url)',
    'const char *HttpZENVELIAPost(const char *user, const char *password, const char *loginUrl, const char *url, const char *postData)',
    'const char *HttpZENVELIAGetBinary(const char *user, const char *password, const char *loginUrl, const char *url, const char *pathName)',
    'const char *HttpZENVELIAUploadFileAndJsonString(const char *user, const char *password, const char *loginUrl, const char *url, const char *filePath, const char *postData, const char *nodeData)',
    'const char *UploadSingleFile(const char *url, const char *file)',
    'const char *UploadTwoFiles(const char *url, const char *file1, const char *file2)',
];
for (const prototype of prototypes)
{
    module.exports[prototype.match(/(\w+)\(/)[1]] = library.func(prototype);
}

if (require.main === module)
{
    const [name, ...args] = process.argv.slice(2);
    if (!module.exports[name])
    {
        console.error('usage: node jshis.js <Function> [arg...]; functions: ' + Object.keys(module.exports).join(', '));
        process.exit(1);
    }
    console.log(module.exports[name](...args));
}
