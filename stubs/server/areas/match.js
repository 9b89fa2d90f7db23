// Stand-in for the game server's matches: matchmaking that pairs two waiting players, or after a
// short wait answers with an opponent the client plays itself (async, PVE); the FTE and training
// requests always get that opponent. Actions are numbered and relayed between the two sides and
// to spectators; results are checked by their hash and pay trophies, and a won match (not a tournament's or
// a friendly one) coins and a chest while a slot is free; replays, history,
// emotes and cheers, reconnects, revenge and direct matches by code.
const crypto = require('crypto');
const { ApiError, route, push } = require('../api');
const state = require('../state');
const cards = require('./cards');
const guild = require('./guild');
const tournament = require('./tournament');
const store = require('./store');
const events = require('./events');

const BOT_WAIT_MS = 3000;
const START_DELAY_MS = 500;
const HISTORY = 20;
const EMOTE = 0, SPECTATE_COUNT = 1, CHEER = 2;
const TOWER_CMD = 'BELNEZA.Simulation.CreateTowerAISystemCommand';

let io = null;
const waiting = [];
const matches = new Map();
const directCodes = new Map();
const finished = new Map();

function newId() {
	return crypto.randomBytes(12).toString('hex');
}

function nick(account) {
	if (!account.user.nickname) account.user.nickname = state.nickname('Player' + account.user.shash, account.user.shash);
	return account.user.nickname;
}

function send(userId, event, payload) {
	if (io && userId) push(io, userId, event, payload);
}

const card = (c) => ({ id: c.id, level: c.level || 1, acc: 0 });

/** A side's loadout: the request's cards, else the account's selected (or given) deck; its towers at the player's level, as its own client builds them. */
function loadout(account, body, deckIndex) {
	cards.ensure(account);
	const level = (id) => (account.cards.find((c) => c.id === id) || { level: 1 }).level;
	const decks = account.deck.decks;
	const deck = decks[deckIndex != null ? deckIndex : account.deck.selected_deck] || decks[0];
	const pick = (given, ids) => (Array.isArray(given) && given.length ? given.map(card) : ids.map((id) => card({ id, level: level(id) })));
	const towers = pick(body.tower, deck.towers).map((t) => Object.assign(t, { level: account.stat.level || 1 }));
	return { cards: pick(body.cards, deck.cards), towers, specials: pick(body.specials, deck.abilities || []) };
}

/** The opponent the client plays itself: the game data's first deck at level 1. */
function botSide(mode) {
	const gd = cards.gamedata();
	const deck = gd.pvp_decks[0];
	const specials = gd.cards.filter((c) => cards.cardType(gd, c.id) === 'SPECIAL').slice(0, 1).map((c) => c.id);
	return {
		bot: true, userId: null, nickname: mode === 'FTE' ? 'Trainer' : 'Bot', trophies: 0, slot: 1, reqId: null, ready: true,
		loadout: { cards: deck.cards.map((id) => card({ id })), towers: deck.towers.map((id) => card({ id })), specials: specials.map((id) => card({ id })) },
	};
}

function side(account, body, reqId, deckIndex) {
	return { bot: false, userId: account.user._id, account, nickname: nick(account), trophies: account.stat.trophies, reqId, ready: false, loadout: loadout(account, body, deckIndex) };
}

function info(s) {
	const g = s.account && s.account.stat.guild_id && guild.guilds.get(s.account.stat.guild_id);
	return { nickname: s.nickname, trophies: s.trophies, towers: s.loadout.towers, specials: s.loadout.specials, cards: s.loadout.cards, guild_name: g ? g.name : null, guild_icon: g ? g.icon : null, slot: s.slot, requestId: s.reqId };
}

/** The matchFound message as one side sees it. */
function found(m, s) {
	const other = m.sides[1 - s.slot];
	return { match_id: m.id, opponent: info(other), playerData: info(s), seed: m.seed, match_async: m.async, one_time_match: false, level_id: m.levelId, game_mode: m.mode, start_ts: m.start, tournament: m.tournament };
}

function levelFor(account) {
	const gd = cards.gamedata();
	const leagues = gd.pvp_leagues.filter((l) => l.req <= account.stat.trophies);
	return (leagues[leagues.length - 1] || gd.pvp_leagues[0]).lid;
}

function createMatch(a, b, opts) {
	const sides = Math.random() < 0.5 ? [a, b] : [b, a];
	sides.forEach((s, i) => { s.slot = i; s.info = info(s); });
	const m = { id: newId(), sides, seed: crypto.randomInt(1 << 30), async: !!opts.async, mode: opts.mode || 'REGULAR', tournament: opts.tournament || null, levelId: levelFor((a.account || b.account)), start: 0, actions: [], seq: 0, spectators: new Set(), completed: {} };
	matches.set(m.id, m);
	for (const s of sides) {
		if (s.bot) continue;
		s.account.match = m.id;
		if (!m.async) guild.memberMatchStatus(s.account, true);
		send(s.userId, 'matchFound', found(m, s));
	}
	return m;
}

function mySide(m, account) {
	return m.sides.find((s) => s.userId === account.user._id);
}

function matchOf(ctx, id) {
	const m = matches.get(id || ctx.account.match);
	if (!m || !mySide(m, ctx.account)) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	return m;
}

function towerCommands(m) {
	const out = [];
	for (const s of m.sides) {
		const ids = s.loadout.towers.map((t) => t.id);
		const level = s.loadout.towers.length ? s.loadout.towers[0].level : 1;
		[[ids[0], 4], [ids[1], 2], [ids[2] || ids[1], 1]].forEach(([id, objective]) => {
			if (id) out.push({ type_name: TOWER_CMD, slot: s.slot, tick: 0, index: out.length, card_id: id, tower_level: level, objective_index: objective });
		});
	}
	return out;
}

function request(mode, alwaysBot) {
	return (ctx) => {
		if (ctx.socket) io = ctx.socket.nsp.server;
		const account = ctx.account;
		cancel(account);
		const reqId = newId();
		const me = side(account, ctx.body, reqId);
		const tournament = ctx.body.tournament || null;
		const other = alwaysBot ? -1 : waiting.findIndex((w) => w.account !== account && w.mode === mode && w.tournament === tournament);
		if (other >= 0) {
			const w = waiting.splice(other, 1)[0];
			clearTimeout(w.timer);
			setTimeout(() => createMatch(w.side, me, { mode, tournament }), 0);
		} else {
			const entry = { account, mode, tournament, side: me, reqId };
			entry.timer = setTimeout(() => {
				const i = waiting.indexOf(entry);
				if (i < 0) return;
				waiting.splice(i, 1);
				createMatch(me, botSide(mode), { async: true, mode, tournament });
			}, alwaysBot ? 0 : BOT_WAIT_MS);
			waiting.push(entry);
		}
		return { result: { m_req_id: reqId, b_id: null, wait_time: Math.ceil(BOT_WAIT_MS / 1000), direct_match: false } };
	};
}

function cancel(account) {
	const i = waiting.findIndex((w) => w.account === account);
	if (i < 0) return false;
	clearTimeout(waiting[i].timer);
	waiting.splice(i, 1);
	return true;
}

route('POST', '/match/request', request('REGULAR', false));
route('POST', '/match/request/tournament', request('TOURNAMENT', false));
route('POST', '/match/request/fte', request('FTE', true));
route('POST', '/match/request/train', request('FRIENDLY', true));
route('POST', '/match/cancel', (ctx) => ({ result: cancel(ctx.account) }));
route('POST', '/match/cancel/tournament', (ctx) => ({ result: cancel(ctx.account) }));

/** Both sides ready (an async match at once): the match starts a moment later, told by startGame. */
route('POST', '/match/ready', (ctx) => {
	const m = matchOf(ctx, ctx.body.match_id);
	mySide(m, ctx.account).ready = true;
	if (m.start === 0 && m.sides.every((s) => s.ready)) {
		m.start = Date.now() + START_DELAY_MS;
		for (const s of m.sides) send(s.userId, 'startGame', { match_id: m.id, start_timestamp_ms: m.start });
	}
	return { result: { match_id: m.id, start_timestamp_ms: m.start } };
});

/** Numbers the action, keeps it, echoes it to its sender and sends it to the other side and spectators. */
route('POST', '/match/act', (ctx) => {
	const m = matchOf(ctx, ctx.body.match_id);
	const cmd = ctx.body.command;
	if (!cmd || !cmd.card_id) throw new ApiError(400, 'ID_ERROR_INVALID_ACTION');
	cmd.slot = mySide(m, ctx.account).slot;
	const last = m.actions.length ? m.actions[m.actions.length - 1].action_id : null;
	const action = { match_id: m.id, action_id: String(++m.seq), last_action_id: last, lat: ctx.body.lat || 0, command: cmd, start_time: m.start };
	cmd.action_id = action.action_id;
	cmd.last_action_id = last;
	m.actions.push(action);
	for (const s of m.sides) if (s.userId !== ctx.account.user._id) send(s.userId, 'pvpAction', action);
	for (const id of m.spectators) send(id, '/spectate/match-action', action);
	return { result: action };
});

route('POST', '/match/send-tick', () => ({}));
route('GET', '/match/heartbeat', () => ({}));

/** Checks the result's hash, pays the side and keeps the match for its history and replay. */
function complete(ctx) {
	const b = ctx.body;
	const m = matchOf(ctx, b.match_id);
	const me = mySide(m, ctx.account);
	const hash = crypto.createHash('sha256').update(String(b.match_id) + b.result + b.stars + JSON.stringify(b.cards || {})).digest('hex');
	if (hash !== b.req_hash) throw new ApiError(400, 'ID_ERROR_INVALID_RESULT');
	if (m.completed[me.slot]) throw new ApiError(400, 'ID_ERROR_MATCH_COMPLETED');
	const gd = cards.gamedata();
	const won = b.result === 1;
	const stat = ctx.account.stat;
	let trophyDelta = 0;
	const drops = [];
	if (m.mode !== 'FRIENDLY') {
		trophyDelta = won ? cards.constant(gd, 'pvp_trophies_win', 30) : b.result === 0 ? -Math.min(stat.trophies, cards.constant(gd, 'pvp_trophies_loss', 20)) : 0;
		ctx.account.highTrophies = Math.max(ctx.account.highTrophies || 0, stat.trophies);
		stat.trophies += trophyDelta;
		const league = gd.pvp_leagues.filter((l) => l.req <= stat.trophies).pop() || gd.pvp_leagues[0];
		stat.league = league.num;
		stat.highest_league = Math.max(stat.highest_league, league.num);
		if (won) {
			stat.total_wins++;
			if (b.stars === 3) stat.total_three_stars_wins++;
			if (m.mode !== 'TOURNAMENT') {
				stat.soft += league.c_reward || 0;
				drops.push({ key: 'soft_currency', value: String(league.c_reward || 0) });
				const chest = store.dropChest(ctx.account);
				if (chest) drops.push({ key: chest, value: '1' });
			}
			events.scoreWin(ctx.account);
		}
		stat.pvp_streak = won ? stat.pvp_streak + 1 : 0;
	}
	if (m.mode === 'TOURNAMENT') tournament.recordMatch(ctx.account, won);
	m.completed[me.slot] = { game_data: b.game_data, result: b.result, stars: b.stars, opp_stars: b.opp_stars, trophyDelta };
	const opp = m.sides[1 - me.slot];
	const entry = {
		id: m.id, player_id: ctx.account.user._id, player_stars: b.stars, opponent_stars: b.opp_stars,
		player_name: me.nickname, opponent_name: opp.nickname,
		player_guild_name: me.info.guild_name, opponent_guild_name: opp.info.guild_name, player_guild_icon: me.info.guild_icon, opponent_guild_icon: opp.info.guild_icon,
		player_cards: me.loadout.cards, player_towers: me.loadout.towers, player_abilities: me.loadout.specials,
		opponent_cards: opp.loadout.cards, opponent_towers: opp.loadout.towers, opponent_abilities: opp.loadout.specials,
		player_trophies: stat.trophies, opponent_trophies: opp.trophies, trophies_awarded: trophyDelta, ts: Math.floor(Date.now() / 1000),
		tournament_gd_id: m.tournament, game_mode: m.mode, gameplay_data_version: (gd.constants.find((c) => c.id === 'gameplay_data_version') || {}).value,
	};
	ctx.account.matchHistory = [entry, ...(ctx.account.matchHistory || [])].slice(0, HISTORY);
	if (m.friendly) guild.friendlyResult(m.friendly, entry);
	finished.set(m.id, m);
	leave(ctx.account, m);
	return { result: { match_id: m.id, drops, daily_rewards: -1, trophy_delta: trophyDelta, received: drops.length > 0, stars_received: b.stars }, stat };
}

route('POST', '/match/complete', complete);
route('POST', '/match/complete/tournament', complete);

function leave(account, m) {
	if (account.match !== m.id) return;
	account.match = null;
	if (!m.async) guild.memberMatchStatus(account, false);
	if (m.sides.every((s) => s.bot || s.account.match !== m.id)) matches.delete(m.id);
}

/** A side is in its match's room from its ready on: leaving it ends its part in the match; before (a rematch found while the old battle unloads) it is nothing. */
route('POST', '/match/leave-room', (ctx) => {
	const m = matches.get(ctx.body.match_id);
	if (m && mySide(m, ctx.account) && mySide(m, ctx.account).ready) {
		leave(ctx.account, m);
		for (const s of m.sides) if (s.userId !== ctx.account.user._id) send(s.userId, 'oppDisconnected', { match_id: m.id });
	}
	return {};
});

/** The running match of the caller, as matchFound gave it; none gives a null result. */
route('GET', '/match/reconnect', (ctx) => {
	const m = ctx.account.match && matches.get(ctx.account.match);
	return { result: m ? found(m, mySide(m, ctx.account)) : null };
});

route('POST', '/match/rejoin-match', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const m = matchOf(ctx, ctx.body.match_id);
	ctx.account.match = m.id;
	for (const s of m.sides) if (s.userId !== ctx.account.user._id) send(s.userId, 'oppReconnected', { match_id: m.id });
	return {};
});

route('POST', '/match/get-match-commands', (ctx) => {
	const m = matches.get(ctx.body.match_id) || finished.get(ctx.body.match_id);
	if (!m) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	return { result: { create_tower_commands: towerCommands(m), use_card_commands: m.actions.map((a) => a.command) } };
});

/** Emotes, cheers and the spectator count go to both sides and the spectators as /match/message. */
function broadcast(m, msg) {
	for (const s of m.sides) send(s.userId, '/match/message', msg);
	for (const id of m.spectators) send(id, '/match/message', msg);
}

route('POST', '/match/emote', (ctx) => {
	const m = matchOf(ctx, ctx.body.match_id);
	broadcast(m, { type: EMOTE, match_id: m.id, slot: mySide(m, ctx.account).slot, emote_id: ctx.body.emote_id, spectators: m.spectators.size });
	return {};
});

route('GET', '/match/spectate', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const target = [...state.accounts.values()].find((a) => a.user.nickname === ctx.body.nickname);
	const m = target && target.match && matches.get(target.match);
	if (!m || m.start === 0) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	m.spectators.add(ctx.account.user._id);
	const watched = mySide(m, target);
	broadcast(m, { type: SPECTATE_COUNT, match_id: m.id, slot: watched.slot, emote_id: null, spectators: m.spectators.size });
	return { result: { create_tower_commands: towerCommands(m), use_card_commands: m.actions.map((a) => a.command), match: found(m, watched), slot: watched.slot, start_ts: m.start, spectators: m.spectators.size, game_mode: m.mode } };
});

/** The client sends the id it kept, which its mode's unload has cleared by then: the match the caller watches is found by the caller. */
route('POST', '/match/leave-spectate', (ctx) => {
	const m = matches.get(ctx.body.match_id) || [...matches.values()].find((w) => w.spectators.has(ctx.account.user._id));
	if (m && m.spectators.delete(ctx.account.user._id)) broadcast(m, { type: SPECTATE_COUNT, match_id: m.id, slot: 0, emote_id: null, spectators: m.spectators.size });
	return {};
});

route('POST', '/match/cheer', (ctx) => {
	const m = matches.get(ctx.body.match_id);
	if (!m || !m.spectators.has(ctx.account.user._id)) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	broadcast(m, { type: CHEER, match_id: m.id, slot: ctx.body.slot || 0, emote_id: null, spectators: m.spectators.size });
	return {};
});

/** The stored game data of a finished match (the caller's side, or the other with opponent_team) and its commands. */
route('POST', '/match/replay', (ctx) => {
	const m = finished.get(ctx.body.match_id);
	if (!m) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	const me = m.sides.find((s) => s.userId === (ctx.body.user_id || ctx.account.user._id)) || m.sides[0];
	const done = m.completed[ctx.body.opponent_team ? 1 - me.slot : me.slot] || Object.values(m.completed)[0];
	if (!done || !done.game_data) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	const data = JSON.parse(done.game_data);
	return { result: { game_data: done.game_data, commands: data.SerializedCommands || [] } };
});

route('GET', '/match/history', (ctx) => ({ result: { matches: ctx.account.matchHistory || [] } }));
route('GET', '/match/latest-matches', (ctx) => ({ result: (ctx.account.matchHistory || []).map((h) => h.id) }));

/** Sends a rematch message (request, answer, start with its code) to both sides of the match, the sender too. */
route('POST', '/match/revenge', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const m = finished.get(ctx.body.match_id) || matches.get(ctx.body.match_id);
	const me = m && mySide(m, ctx.account);
	if (!me) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	const other = m.sides[1 - me.slot];
	if (other.bot) throw new ApiError(400, 'ID_ERROR_OPPONENT_UNAVAILABLE');
	for (const s of m.sides) send(s.userId, 'revengeMessage', { match_id: m.id, message: ctx.body.message, match_code: ctx.body.match_code || '' });
	return {};
});

route('POST', '/match/direct/request', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const code = String(crypto.randomInt(100000, 1000000));
	directCodes.set(code, side(ctx.account, {}, null, ctx.body.selected_deck));
	return { result: { match_code: code } };
});

route('POST', '/match/direct/accept', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const host = directCodes.get(ctx.body.match_code);
	if (!host || host.account === ctx.account) throw new ApiError(404, 'ID_ERROR_MATCH_NOT_FOUND');
	directCodes.delete(ctx.body.match_code);
	const m = createMatch(host, side(ctx.account, {}, null, ctx.body.selected_deck), { mode: 'FRIENDLY' });
	return { result: m.id };
});

/** A guild friendly battle accepted in chat starts a friendly match between its two members (told through the chat's sockets). */
guild.onFriendlyMatch = (host, guest, msg, selectedDeck, server) => {
	if (server) io = server;
	createMatch(side(host, {}, null, host.friendly ? host.friendly.deck : null), side(guest, {}, null, selectedDeck), { mode: 'FRIENDLY' }).friendly = msg;
};

/** Only a match played on the server (not one the client plays alone) can be watched. */
guild.watchable = (account) => {
	const m = account.match && matches.get(account.match);
	return !!m && !m.async;
};

module.exports = { matches, waiting };
