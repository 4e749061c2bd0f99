// Stand-in for the ZENVELIA web service, which cannot be had here: a small Node.js http server on
// 127.0.0.1 with only what JSHIS_DLL calls. Not the real service; every answer is computed from the
// request and the files it stored.
// Settings: ZENVELIA_PORT (8710; 0 takes a free port), ZENVELIA_USER and ZENVELIA_PASSWORD (the one
// account, zenvelia / seismap), ZENVELIA_STORE (the folder of stored files, ./zenvelia-store).
// Always answers with status 200 and says a failure in the body: on any other status the library's
// uploads end its host process, and it learns of a refused login only from the word "Unable".
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const path = require('path');

const port = Number(process.env.ZENVELIA_PORT ?? 8710);
const account = { name: process.env.ZENVELIA_USER ?? 'zenvelia', password: process.env.ZENVELIA_PASSWORD ?? 'seismap' };
const store = path.resolve(process.env.ZENVELIA_STORE ?? 'zenvelia-store');
const sessions = new Map();

fs.mkdirSync(store, { recursive: true });

// Parts of a multipart body; the library closes it with "--boundary" and no trailing "--".
function multipartParts(body, boundary)
{
    const delimiter = Buffer.from('--' + boundary);
    const parts = [];
    let start = body.indexOf(delimiter);
    while (start >= 0)
    {
        const next = body.indexOf(delimiter, start + delimiter.length);
        if (next < 0)
        {
            break;
        }
        const part = body.subarray(start + delimiter.length + 2, next - 2);
        const headerEnd = part.indexOf('\r\n\r\n');
        const headers = part.subarray(0, headerEnd).toString();
        parts.push({
            name: /name="([^"]*)"/.exec(headers)[1],
            filename: /filename="([^"]*)"/.exec(headers)?.[1],
            content: part.subarray(headerEnd + 4),
        });
        start = next;
    }
    return parts;
}

// Stores each file part, and the JSON of a geophys part; answers with what it stored.
function storeUpload(request, body)
{
    const stored = { files: [] };
    for (const part of multipartParts(body, /boundary=(.+)$/.exec(request.headers['content-type'])[1]))
    {
        if (part.filename !== undefined)
        {
            const name = path.basename(part.filename);
            fs.writeFileSync(path.join(store, name), part.content);
            stored.files.push({ part: part.name, name, size: part.content.length });
        }
        else if (part.name === 'geophys')
        {
            fs.writeFileSync(path.join(store, 'geophys.json'), part.content);
            stored.geophys = 'geophys.json';
            stored.nodes = JSON.parse(part.content.toString()).nodes.length;
        }
    }
    return JSON.stringify(stored);
}

function answer(request, body, response)
{
    const url = new URL(request.url, 'http://127.0.0.1');
    const user = sessions.get(/session=(\w+)/.exec(request.headers.cookie ?? '')?.[1]);

    if (request.method === 'POST' && url.pathname === '/login')
    {
        const form = new URLSearchParams(body.toString());
        if (form.get('name') !== account.name || form.get('password') !== account.password)
        {
            return 'Unable to log in as ' + form.get('name');
        }
        const session = crypto.randomBytes(16).toString('hex');
        sessions.set(session, account.name);
        response.setHeader('Set-Cookie', 'session=' + session + '; Path=/');
        return 'Logged in as ' + account.name;
    }
    // Calls made without a login: the stored names, and uploads of files.
    if (request.method === 'GET' && url.pathname === '/files')
    {
        return JSON.stringify(fs.readdirSync(store));
    }
    if (request.method === 'POST' && url.pathname === '/upload')
    {
        return storeUpload(request, body);
    }
    // Calls that need the session cookie of a login.
    if (user === undefined)
    {
        return 'Unable to confirm the session: log in first';
    }
    if (request.method === 'GET' && url.pathname.startsWith('/files/'))
    {
        return fs.readFileSync(path.join(store, path.basename(decodeURIComponent(url.pathname.slice(7)))));
    }
    if (request.method === 'POST' && url.pathname === '/form')
    {
        return JSON.stringify({ user, fields: Object.fromEntries(new URLSearchParams(body.toString())) });
    }
    if (request.method === 'POST' && url.pathname === '/geophys')
    {
        return storeUpload(request, body);
    }
    return 'No such call: ' + request.method + ' ' + url.pathname;
}

const server = http.createServer((request, response) =>
{
    const chunks = [];
    request.on('data', (chunk) => chunks.push(chunk));
    request.on('end', () =>
    {
        let result;
        try
        {
            result = answer(request, Buffer.concat(chunks), response);
        }
        catch (error)
        {
            result = 'Error: ' + error.message;
        }
        response.end(result);
    });
});
server.listen(port, '127.0.0.1', () =>
{
    console.log('ZENVELIA stand-in listening on http://127.0.0.1:' + server.address().port + ', storing in ' + store);
});
