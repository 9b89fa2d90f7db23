// Stand-in for the game's server: `node stubs/server/server.js`, on 127.0.0.1 at PORT (3000 by
// default; 0 picks a free port). Prints "listening on <url>" once it takes requests.
const http = require('http');
const express = require('express');
const { Server } = require('socket.io');
const api = require('./api');
require('./areas/user');
require('./areas/account');
require('./areas/cards');
require('./areas/store');
require('./areas/guild');
require('./areas/mail');
require('./areas/rank');
require('./areas/events');
require('./areas/tournament');
require('./areas/match');
require('./areas/start');

const app = express();
app.use(express.json({ strict: false, limit: '10mb' }));
require('./areas/data')(app);
app.use(api.http());

const server = http.createServer(app);
api.socket(new Server(server));

server.listen(Number(process.env.PORT || 3000), '127.0.0.1', () => {
	console.log('listening on http://127.0.0.1:' + server.address().port);
});
