#!/usr/bin/env node
// Stand-in for the Argos web service (SOAP 1.2) that SeaLib's ArgosServiceConnector calls at the
// ArgosUrl app setting. It reads Argos messages from a data file at start and answers:
//   csvRequest - the messages of the requested programNumber from the last nbDaysFromNow days,
//                as semicolon-separated lines (a header line, then one message per line), each
//                line ending with ';' and a newline, inside <return>;
//   kmlRequest - a KML document with one placemark per message of the requested platformId
//                from the last nbDaysFromNow days, XML-escaped inside <return>;
//   wrong username or password - a SOAP fault with HTTP status 500.
// A reply is gzip-compressed when the request's Accept-Encoding allows gzip, as a web server does.
// Usage: node argos_service.js <messages file> <port> <username> <password>
// The data file is the service's own CSV: a header line naming the columns, then one message
// per line; the "date" column (ISO 8601, UTC) is used for the day filter.
'use strict';
const fs = require('fs');
const http = require('http');
const zlib = require('zlib');

const [file, port, username, password] = process.argv.slice(2);
const lines = fs.readFileSync(file, 'ascii').split(/\r?\n/).filter(l => l.trim() !== '');
const header = lines[0].split(';');
const messages = lines.slice(1).map(l => l.split(';'));
const col = name => header.indexOf(name);

function tag(xml, name) {
    const m = new RegExp('<(?:\\w+:)?' + name + '>([^<]*)</(?:\\w+:)?' + name + '>').exec(xml);
    return m ? m[1] : null;
}

function escape(text) {
    return text.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;');
}

function recent(msg, days) {
    return Date.now() - Date.parse(msg[col('date')] + 'Z') <= days * 86400000;
}

function envelope(body) {
    return '<S:Envelope xmlns:S="http://www.w3.org/2003/05/soap-envelope"><S:Body>' + body + '</S:Body></S:Envelope>';
}

function answer(xml) {
    if (tag(xml, 'username') !== username || tag(xml, 'password') !== password) {
        return [500, envelope('<S:Fault><S:Code><S:Value>S:Sender</S:Value></S:Code>' +
            '<S:Reason><S:Text xml:lang="en">authentification error</S:Text></S:Reason></S:Fault>')];
    }
    const days = Number(tag(xml, 'nbDaysFromNow'));
    if (xml.includes('csvRequest')) {
        const program = tag(xml, 'programNumber');
        const rows = messages.filter(m => m[col('programNumber')] === program && recent(m, days));
        const csv = [header].concat(rows).map(r => r.join(';') + ';\n').join('');
        return [200, envelope('<ns2:csvResponse xmlns:ns2="http://service.dataxmldistribution.argos.cls.fr/types"><return>' +
            escape(csv) + '</return></ns2:csvResponse>')];
    }
    if (xml.includes('kmlRequest')) {
        const platform = tag(xml, 'platformId');
        const marks = messages.filter(m => m[col('platformId')] === platform && recent(m, days)).map(m =>
            '<Placemark><name>' + platform + '</name><TimeStamp><when>' + m[col('date')] + 'Z</when></TimeStamp>' +
            '<Point><coordinates>' + m[col('longitude')] + ',' + m[col('latitude')] + ',0</coordinates></Point></Placemark>');
        const kml = '<kml xmlns="http://www.opengis.net/kml/2.2"><Document><name>' + platform + '</name>' + marks.join('') + '</Document></kml>';
        return [200, envelope('<ns2:kmlResponse xmlns:ns2="http://service.dataxmldistribution.argos.cls.fr/types"><return>' +
            escape(kml) + '</return></ns2:kmlResponse>')];
    }
    return [400, envelope('<S:Fault><S:Code><S:Value>S:Sender</S:Value></S:Code><S:Reason><S:Text xml:lang="en">unknown request</S:Text></S:Reason></S:Fault>')];
}

http.createServer((req, res) => {
    let body = '';
    req.on('data', chunk => body += chunk);
    req.on('end', () => {
        const [status, xml] = answer(body);
        const gzip = /\bgzip\b/.test(req.headers['accept-encoding'] || '');
        res.writeHead(status, Object.assign({ 'Content-Type': 'application/soap+xml; charset=utf-8' },
            gzip ? { 'Content-Encoding': 'gzip' } : {}));
        res.end(gzip ? zlib.gzipSync(xml) : xml);
    });
}).listen(Number(port), '127.0.0.1', () => console.log('Argos stand-in on 127.0.0.1:' + port));
