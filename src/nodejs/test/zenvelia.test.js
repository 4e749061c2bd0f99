'use strict';
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { execFileSync, spawn } = require('node:child_process');
const fs = require('node:fs');
const net = require('node:net');
const os = require('node:os');
const path = require('node:path');

const jshis = path.join(__dirname, '..', 'jshis.js');
// What the called function hands back: the last line that jshis.js prints.
const returned = (...args) => execFileSync(process.execPath, [jshis, ...args], { encoding: 'utf8' }).split('\n').at(-2);

const user = '観測者';
const password = 'p&ss w0rd';
const work = fs.mkdtempSync(path.join(os.tmpdir(), 'zenvelia-'));
const store = path.join(work, 'store');
const local = (name) => path.join(work, name);
let server;
let base;
let login;

before(async () =>
{
    server = spawn(process.execPath, [path.join(__dirname, '..', '..', '..', 'stubs', 'zenvelia-server.js')], {
        env: { ...process.env, ZENVELIA_PORT: '0', ZENVELIA_USER: user, ZENVELIA_PASSWORD: password, ZENVELIA_STORE: store },
        stdio: ['ignore', 'pipe', 'inherit'],
    });
    const line = await new Promise((resolve) => server.stdout.once('data', (data) => resolve(data.toString())));
    base = /http:\/\/127\.0\.0\.1:\d+/.exec(line)[0];
    login = base + '/login';
    fs.writeFileSync(local('a.txt'), 'first file\n');
    fs.writeFileSync(local('b.bin'), Buffer.from([0, 1, 2, 255, 13, 10, 45, 45]));
});

after(() =>
{
    server.kill();
    fs.rmSync(work, { recursive: true, force: true });
});

test('HttpRequest hands back the stored names', () =>
{
    fs.writeFileSync(path.join(store, 'listed.txt'), 'x');
    assert.ok(JSON.parse(returned('HttpRequest', base + '/files')).includes('listed.txt'));
});

test('HttpZENVELIAGet logs in and hands back the stored text with escapes undone', () =>
{
    fs.writeFileSync(path.join(store, 'quake.txt'), '震度\\u0035強');
    assert.equal(returned('HttpZENVELIAGet', user, password, login, base + '/files/quake.txt'), '震度5強');
});

test('HttpZENVELIAPost logs in and posts the form', () =>
{
    assert.deepEqual(JSON.parse(returned('HttpZENVELIAPost', user, password, login, base + '/form', 'cd=13&nm=東京')),
        { user, fields: { cd: '13', nm: '東京' } });
});

test('HttpZENVELIAGetBinary logs in and writes the downloaded bytes to pathName', () =>
{
    const bytes = Buffer.from([0, 255, 13, 10, 26, 128, 92, 117]);
    fs.writeFileSync(path.join(store, 'wave.dat'), bytes);
    assert.equal(returned('HttpZENVELIAGetBinary', user, password, login, base + '/files/wave.dat', local('got.dat')), local('got.dat'));
    assert.deepEqual(fs.readFileSync(local('got.dat')), bytes);
});

test('HttpZENVELIAUploadFileAndJsonString uploads the file and the geophys JSON', () =>
{
    const answer = returned('HttpZENVELIAUploadFileAndJsonString', user, password, login, base + '/geophys',
        local('b.bin'), 'title=観測&depth=10.5&count=2', '35.6,139.7&34.7,135.5');
    assert.deepEqual(JSON.parse(answer), { files: [{ part: 'file', name: 'b.bin', size: 8 }], geophys: 'geophys.json', nodes: 2 });
    assert.deepEqual(fs.readFileSync(path.join(store, 'b.bin')), fs.readFileSync(local('b.bin')));
    assert.deepEqual(JSON.parse(fs.readFileSync(path.join(store, 'geophys.json'))), {
        title: '観測',
        depth: 10.5,
        nodes: [{ longitude: 139.7, latitude: 35.6 }, { longitude: 135.5, latitude: 34.7 }],
    });
});

test('HttpZENVELIAUploadFileAndJsonString refuses a wrong login and missing coordinates', () =>
{
    const upload = (pass, postData, nodeData) => returned('HttpZENVELIAUploadFileAndJsonString', user, pass, login,
        base + '/geophys', local('a.txt'), postData, nodeData);
    assert.equal(upload('wrong', 'count=1', '35.6,139.7'), 'Unable to confirm user account');
    assert.equal(upload(password, 'count=0', '35.6,139.7'), 'Unable to find coordinate information');
    assert.equal(upload(password, 'count=2', '35.6,139.7'), 'Unable to find coordinate information');
});

test('an empty url gives the login answer from HttpZENVELIAGet and nothing from HttpZENVELIAGetBinary', () =>
{
    assert.equal(returned('HttpZENVELIAGet', user, password, login, ''), 'Logged in as ' + user);
    assert.equal(returned('HttpZENVELIAGetBinary', user, password, login, '', local('none.dat')), '');
    assert.ok(!fs.existsSync(local('none.dat')));
});

test('UploadSingleFile stores one file as part file1', () =>
{
    assert.deepEqual(JSON.parse(returned('UploadSingleFile', base + '/upload', local('a.txt'))),
        { files: [{ part: 'file1', name: 'a.txt', size: 11 }] });
    assert.equal(fs.readFileSync(path.join(store, 'a.txt'), 'utf8'), 'first file\n');
});

test('UploadTwoFiles stores both files, or only the first when the second path is empty', () =>
{
    fs.rmSync(path.join(store, 'b.bin'), { force: true });
    assert.deepEqual(JSON.parse(returned('UploadTwoFiles', base + '/upload', local('a.txt'), local('b.bin'))),
        { files: [{ part: 'file1', name: 'a.txt', size: 11 }, { part: 'file2', name: 'b.bin', size: 8 }] });
    assert.deepEqual(fs.readFileSync(path.join(store, 'b.bin')), fs.readFileSync(local('b.bin')));
    assert.deepEqual(JSON.parse(returned('UploadTwoFiles', base + '/upload', local('b.bin'), '')),
        { files: [{ part: 'file1', name: 'b.bin', size: 8 }] });
});

test('HttpRequest to a port where nothing listens hands back the error message', async () =>
{
    const probe = net.createServer().listen(0, '127.0.0.1');
    await new Promise((resolve) => probe.once('listening', resolve));
    const port = probe.address().port;
    await new Promise((resolve) => probe.close(resolve));
    assert.match(returned('HttpRequest', 'http://127.0.0.1:' + port + '/files'), /refused/i);
});

test('a login answered with an error status hands back Unable instead of ending the host', async () =>
{
    const refusing = spawn(process.execPath, ['-e', "require('http').createServer((q, s) => { s.statusCode = 401; s.end(); })" +
        ".listen(0, '127.0.0.1', function () { console.log(this.address().port); })"]);
    const refused = 'http://127.0.0.1:' + String(await new Promise((resolve) => refusing.stdout.once('data', resolve))).trim();
    try
    {
        assert.equal(returned('HttpZENVELIAUploadFileAndJsonString', user, password, refused + '/login', refused + '/geophys',
            local('a.txt'), 'count=1', '35.6,139.7'), 'Unable to confirm user account');
        assert.match(returned('HttpZENVELIAGet', user, password, refused + '/login', refused + '/files/a.txt'), /^Unable .*\(401\)/);
        assert.match(returned('HttpZENVELIAGetBinary', user, password, refused + '/login', refused + '/files/a.txt', local('c.dat')),
            /^Unable .*\(401\)/);
    }
    finally
    {
        refusing.kill();
    }
});
