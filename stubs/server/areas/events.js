// Stand-in for the game server's live events: each event of the game data runs a week at a time,
// players earn a point for each match won while it runs, and its leaderboards rank the accounts (or their
// guilds) by those points, for this week's run or the one before.
const crypto = require('crypto');
const { ApiError, route } = require('../api');
const state = require('../state');
const cards = require('./cards');
const rank = require('./rank');

const WEEK = 7 * 24 * 3600;

/** The run of an event that holds the given time (the week counted from the epoch's Monday). */
function run(gamedataId, at = Date.now() / 1000) {
	const week = Math.floor((at - 4 * 24 * 3600) / WEEK);
	const start = week * WEEK + 4 * 24 * 3600;
	return { _id: gamedataId + '_' + week, gamedata_id: gamedataId, start_time: start, end_time: start + WEEK };
}

function runs(at) {
	return (cards.gamedata().live_ops_events || []).map((e) => run(e.id, at));
}

function findRun(id, previous) {
	const current = runs().find((r) => r._id === id || r.gamedata_id === id);
	if (!current) throw new ApiError(404, 'ID_ERROR_EVENT_NOT_FOUND');
	return previous ? run(current.gamedata_id, current.start_time - 1) : current;
}

const points = (account, runId) => (account.eventPoints && account.eventPoints[runId]) || 0;

function addPoints(account, runId, pts) {
	account.eventPoints = account.eventPoints || {};
	account.eventPoints[runId] = points(account, runId) + pts;
}

function board(runId, caller) {
	const rows = rank.ranked([...state.accounts.values()].map((a) => rank.userRow(a, points(a, runId))));
	return { user: rows.find((r) => r.ref_id === caller.user._id) || null, top: rows.slice(0, 200) };
}

route('GET', '/live-events/get-events', (ctx) => ({
	result: { live_events: runs().map((r) => Object.assign({ user_rank: board(r._id, ctx.account).user.rank }, r)) },
}));

route('POST', '/live-events/user-leaderboard', (ctx) => {
	const current = findRun(ctx.body.event_id, false);
	const before = findRun(ctx.body.event_id, true);
	return { result: { current: board(current._id, ctx.account), previous: board(before._id, ctx.account) } };
});

route('POST', '/live-events/guild-leaderboard', (ctx) => {
	const runId = findRun(ctx.body.event_id, ctx.body.previous === true || ctx.body.previous === 'true')._id;
	const accounts = [...state.accounts.values()].map((a) => ({ stat: Object.assign({}, a.stat, { trophies: points(a, runId) }) }));
	return { result: rank.guilds(accounts) };
});

/** The event running now: the first of the game data's events. */
function currentRun() {
	const list = runs();
	if (!list.length) throw new ApiError(404, 'ID_ERROR_EVENT_NOT_FOUND');
	return list[0];
}

/** A won match scores a point in the event running now, if any. */
function scoreWin(account) {
	const list = runs();
	if (list.length) addPoints(account, list[0]._id, 1);
}

route('GET', '/events/list', () => ({ result: { events: runs().map((r) => ({ _id: r._id, start: r.start_time, end: r.end_time })) } }));

/** An event match: the opponent is the account nearest the caller in event points. */
route('POST', '/events/match/request', (ctx) => {
	const runId = currentRun()._id;
	const mine = points(ctx.account, runId);
	const others = [...state.accounts.values()].filter((a) => a !== ctx.account);
	if (!others.length) throw new ApiError(404, 'ID_ERROR_NO_OPPONENT');
	others.sort((a, b) => Math.abs(points(a, runId) - mine) - Math.abs(points(b, runId) - mine));
	const opp = others[0];
	ctx.account.eventBattle = { id: crypto.randomBytes(12).toString('hex'), chr_id: ctx.body.chr_id };
	return {
		result: {
			battle_id: ctx.account.eventBattle.id,
			opponent: { _id: opp.user._id, name: opp.user.nickname, rank: board(runId, opp).user.rank, level: opp.stat.level, pts: points(opp, runId) },
		},
	};
});

/** Ends the event match; a win (battle_result 1) earns a point. */
route('POST', '/events/match/complete', (ctx) => {
	if (!ctx.account.eventBattle) throw new ApiError(400, 'ID_ERROR_NO_MATCH');
	ctx.account.eventBattle = null;
	if (Number(ctx.body.battle_result) === 1) addPoints(ctx.account, currentRun()._id, 1);
	return { result: {} };
});

route('GET', '/events/leaderboard/current', (ctx) => {
	const b = board(currentRun()._id, ctx.account);
	return { result: { position: b.user.rank, leaderboards: b.top.map((r) => ({ user_id: r.ref_id, username: r.id, position: r.rank })) } };
});

module.exports = { run, addPoints, currentRun, scoreWin };
