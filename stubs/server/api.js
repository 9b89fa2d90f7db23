// Stand-in for the game server's request layer: one route table served over HTTP (express) and
// over Socket.IO (event = path, payload {body, headers}, answered on the ack as [error, reply]).
const crypto = require('crypto');
const fs = require('fs');
const path = require('path');
const state = require('./state');

const DATA_DIR = path.join(__dirname, '..', '..', '002_Hail', 'Assets', 'Data');
const routes = new Map();

class ApiError extends Error {
	constructor(statusCode, message, options = {}) {
		super(message);
		this.statusCode = statusCode;
		this.retriable = !!options.retriable;
		this.fatal = !!options.fatal;
		this.silent = !!options.silent;
	}

	toJSON() {
		return { message: this.message, statusCode: this.statusCode, retriable: this.retriable, fatal: this.fatal, silent: this.silent };
	}
}

/** Registers a handler: handler(ctx) returns the reply's fields ({result, user, stat, ...}).
 * Unless open is set, the caller must send a known belneza-token; ctx.account is its account. */
function route(method, routePath, handler, options = {}) {
	routes.set(routePath, { method, handler, open: !!options.open });
}

/** The game data file as the envelope names it: its hash, a version from the hash, and its URL. */
function gamedataInfo(baseUrl) {
	const file = path.join(DATA_DIR, 'gamedata.json');
	if (!fs.existsSync(file)) return null;
	const hash = crypto.createHash('md5').update(fs.readFileSync(file)).digest('hex');
	return { version: hash.slice(0, 8), hash, url: baseUrl + '/data/gamedata.json' };
}

async function handle(routePath, ctx) {
	const started = Date.now();
	if (process.env.MAINTENANCE) throw new ApiError(430, 'ID_ERROR_MAINTENANCE_MODE', { fatal: true });
	const entry = routes.get(routePath);
	if (!entry) throw new ApiError(404, 'ID_ERROR_NOT_FOUND');
	const gamedata = gamedataInfo(ctx.baseUrl);
	const token = ctx.headers['belneza-token'];
	ctx.account = token ? state.byAccessToken(token) : null;
	if (!entry.open && !ctx.account) throw new ApiError(420, 'ID_ERROR_INVALID_TOKEN');
	const dataVersion = ctx.headers['belneza-data-version'];
	if (dataVersion && gamedata && dataVersion !== gamedata.version) throw new ApiError(480, 'ID_ERROR_GAMEDATAUPDATE_MESSAGE');
	const reply = (await entry.handler(ctx)) || {};
	return Object.assign({ result: null }, reply, { gamedata, ts: Date.now(), p_ms: Date.now() - started });
}

function asError(e) {
	if (e instanceof ApiError) return e;
	console.error(e);
	return new ApiError(500, 'ID_ERROR_SERVER_UNAVAIL', { retriable: true, fatal: true });
}

/** Express middleware: GET takes its body from the query string, the rest from the JSON body. */
function http() {
	return async (req, res) => {
		const ctx = {
			method: req.method,
			body: req.method === 'GET' ? req.query : (req.body || {}),
			headers: req.headers,
			baseUrl: req.protocol + '://' + req.get('host'),
		};
		try {
			res.json(await handle(req.path, ctx));
		} catch (e) {
			const error = asError(e);
			res.status(error.statusCode >= 400 && error.statusCode < 600 ? error.statusCode : 400).json({ error });
		}
	};
}

/** Socket.IO: each request binds the socket to the caller's account, so pushes reach it. */
function socket(io) {
	io.on('connection', (sock) => {
		sock.onAny(async (event, raw, ack) => {
			if (typeof ack !== 'function') return;
			let payload;
			try {
				payload = typeof raw === 'string' ? JSON.parse(raw) : (raw || {});
			} catch (e) {
				ack(new ApiError(400, 'ID_ERROR_PARSING_RESPONSE'), null);
				return;
			}
			const ctx = {
				method: null,
				body: payload.body || {},
				headers: payload.headers || {},
				baseUrl: 'http://' + sock.handshake.headers.host,
				socket: sock,
			};
			try {
				const reply = await handle(event, ctx);
				if (ctx.account) sock.join('user:' + ctx.account.user._id);
				ack(null, reply);
			} catch (e) {
				ack(asError(e), null);
			}
		});
	});
}

/** Sends a server message to every socket of an account, in the layout of an ack: [null, payload]. */
function push(io, userId, event, payload) {
	io.to('user:' + userId).emit(event, null, payload);
}

module.exports = { ApiError, route, http, socket, push, DATA_DIR, gamedataInfo };
