'use strict';
const test = require('node:test');
const assert = require('node:assert');
const { execFileSync } = require('node:child_process');
const path = require('node:path');

const jshis = path.join(__dirname, '..', 'jshis.js');
const run = (...args) => execFileSync(process.execPath, [jshis, ...args], { encoding: 'utf8' });

test('strings cross the bridge both ways, Japanese text intact', () =>
{
    assert.equal(run('Count', '日本語abc'), '6\n');
    assert.equal(run('Through', '東京 都'), '東京 都\n');
    assert.equal(run('ConvertUtf8', '震度5強'), '震度5強\n震度5強\n');
    assert.equal(run('GetString'), 'Hello from C# DLL\n');
});

test('ParseJsonOffices prints each office and hands back Completed', () =>
{
    const json = '[{"cd":"13","nm":"東京"},{"cd":"27","nm":"大阪"}]';
    assert.equal(run('ParseJsonOffices', json), json + '\n'
        + 'jsonData.cd = 13\njsonData.nm = 東京\n'
        + 'jsonData.cd = 27\njsonData.nm = 大阪\n'
        + 'Completed\n');
});
