// Stand-ins for the operator's SMSC and SMTP server, on 127.0.0.1 only.
// Usage: node servers.js SMPP_PORT SMTP_PORT SYSTEM_ID PASSWORD
// The SMSC takes a bind only with SYSTEM_ID and PASSWORD, answers each submit_sm with a new
// message_id, refuses an empty destination and answers unbind. The SMTP server takes every mail.
// Each SMS and mail taken is printed as a line.
const smpp = require('smpp');
const { SMTPServer } = require('smtp-server');

const [smppPort, smtpPort, systemId, password] = process.argv.slice(2);
let lastMessageId = 0;

smpp.createServer(session => {
    session.on('bind_transmitter', pdu => {
        if (pdu.system_id !== systemId || pdu.password !== password) {
            console.log(`SMPP bind refused for ${pdu.system_id}`);
            session.send(pdu.response({ command_status: smpp.ESME_RBINDFAIL }));
            session.close();
            return;
        }
        console.log(`SMPP bound ${pdu.system_id}`);
        session.send(pdu.response({ system_id: 'stand-in' }));
    });
    session.on('submit_sm', pdu => {
        if (!pdu.destination_addr) {
            session.send(pdu.response({ command_status: smpp.ESME_RINVDSTADR }));
            return;
        }
        const text = pdu.message_payload ? pdu.message_payload.message : pdu.short_message.message;
        console.log(`SMS from ${pdu.source_addr} to ${pdu.destination_addr}: ${text}`);
        session.send(pdu.response({ message_id: String(++lastMessageId) }));
    });
    session.on('unbind', pdu => {
        console.log('SMPP unbind');
        session.send(pdu.response());
        session.close();
    });
    session.on('error', error => console.log(`SMPP ${error.message}`));
}).listen(Number(smppPort), '127.0.0.1');

new SMTPServer({
    authOptional: true,
    disabledCommands: ['STARTTLS'],
    onData(stream, session, callback) {
        let data = '';
        stream.on('data', chunk => data += chunk);
        stream.on('end', () => {
            const subject = (data.split(/\r?\n\r?\n/)[0].match(/^Subject: (.*)$/mi) || [])[1];
            const to = session.envelope.rcptTo.map(r => r.address).join(', ');
            console.log(`Mail from ${session.envelope.mailFrom.address} to ${to}: ${subject}`);
            callback();
        });
    }
}).listen(Number(smtpPort), '127.0.0.1');
