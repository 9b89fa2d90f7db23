// Stand-in for the game server's guilds and guild chat: guilds, members and their roles, join
// requests, the chat history with card requests, donations and friendly battles, all in memory;
// each chat message is pushed to the guild's connected members.
const crypto = require('crypto');
const { ApiError, route, push } = require('../api');
const state = require('../state');
const cards = require('./cards');

const LEADER = 1, CO_LEADER = 2, ELDER = 3, MEMBER = 4;
const OPEN = 0;
const TEXT = 1, ASK_DONATION = 2, ASK_TO_JOIN = 3, JOINED = 4, LEFT = 5, KICKED = 6, FRIENDLY = 7, PROMOTED = 8, DEMOTED = 9, SHARE_REPLAY = 10;
const HISTORY = 50;

const guilds = new Map();
let io = null;
let lastTs = 0;

function nick(account) {
	if (!account.user.nickname) account.user.nickname = state.nickname('Player' + account.user.shash, account.user.shash);
	return account.user.nickname;
}

function byNick(nickname) {
	for (const a of state.accounts.values()) if (a.user.nickname === nickname) return a;
	return null;
}

function league(gd, account) {
	return gd.pvp_leagues.find((l) => l.num === account.stat.league) || gd.pvp_leagues[0];
}

function guildOf(account) {
	const g = account.stat.guild_id ? guilds.get(account.stat.guild_id) : null;
	if (!g) throw new ApiError(400, 'ID_ERROR_NOT_IN_GUILD');
	return g;
}

function member(g, account) {
	return g.members.find((m) => m.id === account.user._id);
}

function requireRole(g, account, maxStatus) {
	const m = member(g, account);
	if (!m || m.status > maxStatus) throw new ApiError(403, 'ID_ERROR_GUILD_NOT_ALLOWED');
	return m;
}

function view(g) {
	const { members, messages, ...fields } = g;
	const trophies = members.reduce((sum, m) => sum + state.accounts.get(m.id).stat.trophies, 0);
	return Object.assign({}, fields, { tot_users: members.length, trophies: String(trophies), online_users: online(g) });
}

function online(g) {
	if (!io) return 0;
	return g.members.filter((m) => (io.sockets.adapter.rooms.get('user:' + m.id) || new Set()).size > 0).length;
}

function infoReply(account, g) {
	return { result: { guild: g ? view(g) : null, pos: 0, online: g ? online(g) : 0, daily_donations: daily(account).count }, stat: account.stat, user: account.user };
}

function daily(account) {
	const day = new Date().toISOString().slice(0, 10);
	if (!account.donations || account.donations.day !== day) account.donations = { day, count: 0 };
	return account.donations;
}

function setGuild(account, g, status) {
	account.stat.guild_id = g ? g._id : null;
	account.stat.guild_name = g ? g.name : null;
	account.stat.guild_icon = g ? g.icon : null;
	account.stat.guild_status = g ? status : 0;
	account.stat.guild_level = g ? g.level : 1;
	account.stat.guild_join = g ? Math.floor(Date.now() / 1000) : 0;
}

/** Adds a message to the guild's history and pushes it to every member's sockets. */
function post(g, account, type, fields = {}, others = []) {
	lastTs = Math.max(Date.now(), lastTs + 1);
	const m = member(g, account);
	const msg = Object.assign({ from: account ? nick(account) : null, msg: '', _t: lastTs, room: g._id, type, status: m ? m.status : MEMBER, _c: 0, payload: {}, _d_by: [], _d_nick: {} }, fields);
	msg.payload = Object.assign({ u_lvl: account ? account.stat.level : 0, u_tro: account ? account.stat.trophies : 0 }, msg.payload);
	g.messages.push(msg);
	if (g.messages.length > HISTORY) g.messages.shift();
	publish(g, msg, others);
	return msg;
}

function publish(g, msg, others = []) {
	if (!io) return;
	for (const id of new Set([...g.members.map((m) => m.id), ...others])) push(io, id, '/chat/message-received', msg);
}

function message(g, ts) {
	const msg = g.messages.find((m) => m._t === Number(ts));
	if (!msg) throw new ApiError(404, 'ID_ERROR_MESSAGE_NOT_FOUND');
	return msg;
}

function messageReply(account, msg) {
	return { result: { message: msg, daily_donations: daily(account).count }, stat: account.stat };
}

function join(g, account) {
	if (g.members.length >= g.max_users) throw new ApiError(400, 'ID_ERROR_GUILD_FULL');
	g.members.push({ id: account.user._id, status: MEMBER, donations: 0 });
	setGuild(account, g, MEMBER);
	post(g, account, JOINED);
}

function leave(g, account, type, by) {
	const m = member(g, account);
	g.members = g.members.filter((x) => x !== m);
	setGuild(account, null);
	if (g.members.length === 0) {
		guilds.delete(g._id);
		return;
	}
	if (m.status === LEADER) {
		const next = g.members.slice().sort((a, b) => a.status - b.status)[0];
		next.status = LEADER;
		const heir = state.accounts.get(next.id);
		heir.stat.guild_status = LEADER;
		g.leader = nick(heir);
	}
	post(g, by || account, type, type === KICKED ? { payload: { target_id: nick(account) } } : {}, [account.user._id]);
}

/** Adds guild experience; a level reached is pushed to the members as /guild/update. */
function addXp(g, amount) {
	const gd = cards.gamedata();
	g.xp += amount;
	for (const row of gd.guild_experience) if (g.xp >= row.exp_tot && row.level > g.level) g.level = row.level;
	for (const m of g.members) state.accounts.get(m.id).stat.guild_level = g.level;
	if (io) for (const m of g.members) push(io, m.id, '/guild/update', { xp: g.xp, level: g.level });
}

route('POST', '/guild', (ctx) => {
	const a = cards.ensure(ctx.account);
	const gd = cards.gamedata();
	if (a.stat.guild_id) throw new ApiError(400, 'ID_ERROR_USER_ALREADY_IN_GUILD');
	if (!ctx.body.name) throw new ApiError(400, 'ID_ERROR_GUILD_NAME');
	const cost = cards.constant(gd, 'guild_create_cost', 0);
	if (a.stat.soft < cost) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_SOFT_CURRENCY');
	a.stat.soft -= cost;
	const g = {
		_id: crypto.randomBytes(12).toString('hex'), name: ctx.body.name, leader: nick(a), g_type: ctx.body.g_type || OPEN,
		max_users: cards.constant(gd, 'guild_max_members', 50), message: ctx.body.message || '', icon: ctx.body.icon || '',
		region: ctx.body.region || '', min_points: ctx.body.min_points || 0, global_pos: 0, xp: 0, level: 1, w_don: 0,
		members: [{ id: a.user._id, status: LEADER, donations: 0 }], messages: [],
	};
	guilds.set(g._id, g);
	setGuild(a, g, LEADER);
	post(g, a, JOINED);
	return infoReply(a, g);
});

route('POST', '/guild/update', (ctx) => {
	const g = guildOf(ctx.account);
	requireRole(g, ctx.account, CO_LEADER);
	for (const f of ['message', 'icon', 'region', 'min_points', 'g_type']) if (ctx.body[f] !== undefined && ctx.body[f] !== null) g[f] = ctx.body[f];
	for (const m of g.members) state.accounts.get(m.id).stat.guild_icon = g.icon;
	return { result: view(g), stat: ctx.account.stat };
});

route('POST', '/guild/join', (ctx) => {
	const a = ctx.account;
	const g = guilds.get(ctx.body.guild);
	if (!g) throw new ApiError(404, 'ID_ERROR_GUILD_NOT_FOUND');
	if (a.stat.guild_id) throw new ApiError(400, 'ID_ERROR_USER_ALREADY_IN_GUILD');
	if (a.stat.trophies < g.min_points) throw new ApiError(400, 'ID_ERROR_GUILD_NOT_ENOUGH_TROPHIES');
	if (g.members.length >= g.max_users) throw new ApiError(400, 'ID_ERROR_GUILD_FULL');
	if (g.g_type === OPEN) join(g, a);
	else if (!g.messages.some((m) => m.type === ASK_TO_JOIN && m._c === 0 && m.from === nick(a))) post(g, a, ASK_TO_JOIN, { msg: ctx.body.msg || '' });
	return infoReply(a, g);
});

route('POST', '/guild/leave', (ctx) => {
	leave(guildOf(ctx.account), ctx.account, LEFT);
	return { stat: ctx.account.stat };
});

route('GET', '/guild/info', (ctx) => infoReply(ctx.account, guilds.get(ctx.body.guild) || null));

route('GET', '/guild/user-info', (ctx) => infoReply(ctx.account, ctx.account.stat.guild_id ? guilds.get(ctx.account.stat.guild_id) : null));

function leaderboard(g, score) {
	const rows = g.members.map((m) => {
		const a = state.accounts.get(m.id);
		return { id: nick(a), trophies: a.stat.trophies, level: a.stat.level, ref_id: a.user._id, status: m.status, donations: m.donations, score: score(a, m), online_status: io && (io.sockets.adapter.rooms.get('user:' + m.id) || new Set()).size > 0 ? 1 : 0, match_status: module.exports.watchable(a) ? 1 : 0 };
	});
	rows.sort((x, y) => y.trophies - x.trophies).forEach((r, i) => { r.rank = i + 1; });
	return { leaderboard: rows, weekly: [{ l_type: 'w_don', items: g.members.map((m) => ({ ref_id: m.id, score: m.donations })) }] };
}

route('GET', '/guild/leaderboard', (ctx) => {
	const g = guilds.get(ctx.body.guild);
	if (!g) throw new ApiError(404, 'ID_ERROR_GUILD_NOT_FOUND');
	return { result: leaderboard(g, (a) => a.stat.trophies) };
});

route('GET', '/leaderboards/quest', (ctx) => {
	const g = guilds.get(ctx.body.guildId);
	if (!g) throw new ApiError(404, 'ID_ERROR_GUILD_NOT_FOUND');
	return { result: leaderboard(g, (a) => ((a.achievements || []).find((x) => x.id === ctx.body.questId) || { progress: 0 }).progress) };
});

route('POST', '/guild/search', (ctx) => {
	const q = ctx.body;
	const any = (v) => !v || v === '*';
	const found = [...guilds.values()].filter((g) => (any(q.name) || g.name.toLowerCase().includes(String(q.name).toLowerCase()))
		&& (any(q.region) || g.region === q.region) && (q.g_type == null || g.g_type === Number(q.g_type)) && g.members.length >= (q.min_members || 0) && (!q.max_members || g.members.length <= q.max_members)
		&& g.min_points >= (q.min_points || 0) && g.level >= (q.level || 0)
		&& (!q.can_join || (g.members.length < g.max_users && ctx.account.stat.trophies >= g.min_points)));
	return { result: { guilds: found.map(view) } };
});

route('POST', '/guild/approve', (ctx) => {
	const g = guildOf(ctx.account);
	requireRole(g, ctx.account, ELDER);
	const msg = message(g, ctx.body.messageId);
	const asker = byNick(msg.from);
	msg._c = 1;
	msg.payload.approver_nickname = nick(ctx.account);
	if (!asker || asker.stat.guild_id) msg._c = -1;
	else join(g, asker);
	publish(g, msg);
	return messageReply(ctx.account, msg);
});

route('POST', '/guild/deny', (ctx) => {
	const g = guildOf(ctx.account);
	requireRole(g, ctx.account, ELDER);
	const msg = message(g, ctx.body.messageId);
	msg._c = 1;
	publish(g, msg);
	return messageReply(ctx.account, msg);
});

function target(g, nickname) {
	const a = byNick(nickname);
	const m = a && member(g, a);
	if (!m) throw new ApiError(404, 'ID_ERROR_USER_NOT_FOUND');
	return { a, m };
}

route('POST', '/guild/kick', (ctx) => {
	const g = guildOf(ctx.account);
	const me = requireRole(g, ctx.account, CO_LEADER);
	const { a, m } = target(g, ctx.body.targetId);
	if (m.status <= me.status) throw new ApiError(403, 'ID_ERROR_GUILD_NOT_ALLOWED');
	leave(g, a, KICKED, ctx.account);
	return messageReply(ctx.account, g.messages[g.messages.length - 1]);
});

function changeRole(ctx, delta, type) {
	const g = guildOf(ctx.account);
	const me = requireRole(g, ctx.account, CO_LEADER);
	const { a, m } = target(g, ctx.body.userId);
	const status = m.status + delta;
	if (m.status <= me.status || status <= me.status && me.status !== LEADER || status < CO_LEADER || status > MEMBER) throw new ApiError(403, 'ID_ERROR_GUILD_NOT_ALLOWED');
	m.status = status;
	a.stat.guild_status = status;
	post(g, ctx.account, type, { payload: { target_id: nick(a) } });
	return { stat: ctx.account.stat };
}

route('POST', '/guild/promote', (ctx) => changeRole(ctx, -1, PROMOTED));

route('POST', '/guild/demote', (ctx) => changeRole(ctx, 1, DEMOTED));

route('POST', '/guild/send-inbox-mail', (ctx) => {
	const g = guildOf(ctx.account);
	requireRole(g, ctx.account, CO_LEADER);
	for (const m of g.members) {
		state.accounts.get(m.id).gifts.push({ uid: crypto.randomBytes(8).toString('hex'), type: 'guild_mail', subject: g.name, msg: ctx.body.message || '', from: nick(ctx.account), ts: Date.now(), items: [], payload: { guild_id: g._id, guild_name: g.name, guild_icon: g.icon } });
	}
	return {};
});

route('POST', '/guild/invite-user', (ctx) => {
	const g = guildOf(ctx.account);
	const a = byNick(ctx.body.nickname);
	if (!a) throw new ApiError(404, 'ID_ERROR_USER_NOT_FOUND');
	if (a.stat.guild_id) throw new ApiError(400, 'ID_ERROR_USER_ALREADY_IN_GUILD');
	a.gifts.push({ uid: crypto.randomBytes(8).toString('hex'), type: 'guild_invite', subject: g.name, msg: '', from: nick(ctx.account), ts: Date.now(), items: [], payload: { guild_id: g._id, guild_name: g.name, guild_icon: g.icon } });
	return {};
});

route('POST', '/guild/donation/ask', (ctx) => {
	const a = ctx.account;
	const g = guildOf(a);
	const gd = cards.gamedata();
	const card = gd.cards.find((c) => c.id === ctx.body.itemId);
	if (!card) throw new ApiError(404, 'ID_ERROR_CARD_NOT_FOUND');
	const max = (league(gd, a).g_req || [])[card.rarity] || 0;
	if (max <= 0) throw new ApiError(400, 'ID_ERROR_CARD_NOT_REQUESTABLE');
	const open = g.messages.find((m) => m.type === ASK_DONATION && m.from === nick(a) && m._c < m.payload.d_max);
	if (open && Date.now() - open._t < league(gd, a).g_h * 3600 * 1000) throw new ApiError(400, 'ID_ERROR_DONATION_REQUEST_COOLDOWN');
	const owned = cards.addCopies(a, card.id, 0);
	const msg = post(g, a, ASK_DONATION, { payload: { i_id: card.id, d_max: max, total_i: owned.acc, u_don: 0 } });
	return messageReply(a, msg);
});

route('POST', '/guild/donation/send', (ctx) => {
	const a = ctx.account;
	const g = guildOf(a);
	const gd = cards.gamedata();
	const msg = message(g, ctx.body.messageId);
	const receiver = byNick(msg.from);
	const card = gd.cards.find((c) => c.id === msg.payload.i_id);
	if (msg.type !== ASK_DONATION || !receiver || receiver === a) throw new ApiError(400, 'ID_ERROR_DONATION_NOT_ALLOWED');
	if (msg._c >= msg.payload.d_max) throw new ApiError(400, 'ID_ERROR_DONATION_COMPLETE');
	if (daily(a).count >= league(gd, a).don_max) throw new ApiError(400, 'ID_ERROR_DAILY_DONATIONS_MAX');
	const mine = msg._d_by.filter((s) => s === a.user.shash).length;
	if (mine >= (league(gd, a).g_don || [])[card.rarity]) throw new ApiError(400, 'ID_ERROR_DONATION_MAX_PER_REQUEST');
	const own = cards.addCopies(a, card.id, 0);
	if (own.acc <= 0) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_CARDS');
	own.acc -= 1;
	cards.addCopies(receiver, card.id, 1);
	daily(a).count += 1;
	member(g, a).donations += 1;
	g.w_don += 1;
	a.stat.donations += 1;
	const reward = gd.donation_rewards.find((r) => r.donation_rarity === card.rarity);
	if (reward) {
		a.stat.xp += reward.donation_xp;
		a.stat.soft += reward.donation_essence;
	}
	msg._c += 1;
	msg._d_by.push(a.user.shash);
	msg._d_nick[a.user.shash] = nick(a);
	msg.payload.current_donator = nick(a);
	publish(g, msg);
	addXp(g, reward ? reward.donation_xp : 1);
	// The client takes the donated copy off its own count (GuildService.SendDonation): no card list in the reply.
	return messageReply(a, msg);
});

route('POST', '/guild/share-replay', (ctx) => {
	post(guildOf(ctx.account), ctx.account, SHARE_REPLAY, { msg: ctx.body.message || '', payload: { match_data: ctx.body.match_data, replay_views: 0 } });
	return {};
});

route('POST', '/guild/friendly/request', (ctx) => {
	const a = ctx.account;
	const msg = post(guildOf(a), a, FRIENDLY, { msg: ctx.body.message || '', payload: { level_id: ctx.body.level_id || '' } });
	a.friendly = { ts: msg._t, deck: ctx.body.selected_deck };
	return messageReply(a, msg);
});

route('POST', '/guild/friendly/cancel', (ctx) => {
	const g = guildOf(ctx.account);
	const msg = message(g, ctx.body.message_id);
	if (msg.from !== nick(ctx.account) || msg._c !== 0) throw new ApiError(400, 'ID_ERROR_FRIENDLY_NOT_OPEN');
	msg._c = -1;
	publish(g, msg);
	return messageReply(ctx.account, msg);
});

route('POST', '/guild/friendly/accept', (ctx) => {
	const a = ctx.account;
	const g = guildOf(a);
	const msg = message(g, ctx.body.message_id);
	const host = byNick(msg.from);
	if (msg.type !== FRIENDLY || msg._c !== 0 || !host || host === a) throw new ApiError(400, 'ID_ERROR_FRIENDLY_NOT_OPEN');
	msg._c = 1;
	msg.payload.target_id = nick(a);
	msg.payload.friendly_accept_ts = Date.now();
	publish(g, msg);
	if (typeof module.exports.onFriendlyMatch === 'function') module.exports.onFriendlyMatch(host, a, msg, ctx.body.selected_deck, io);
	return {};
});

/** A friendly battle's first result finishes its chat message (2) with that side's match, for its Watch; the requester's, when it comes, is the one kept. */
function friendlyResult(msg, matchData) {
	if (msg._c !== 1 && !(msg._c === 2 && matchData.player_name === msg.from)) return;
	msg._c = 2;
	msg.payload.match_data = matchData;
	const g = guilds.get(msg.room);
	if (g) publish(g, msg);
}

route('POST', '/chat/connect', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const g = guildOf(ctx.account);
	return { result: { token: ctx.account.accessToken, last_msgs: g.messages } };
});

route('POST', '/chat/disconnect', () => ({}));

route('POST', '/guild/message/send', (ctx) => {
	if (ctx.socket) io = ctx.socket.nsp.server;
	const text = String(ctx.body.msg || '').trim();
	if (!text) throw new ApiError(400, 'ID_ERROR_EMPTY_MESSAGE');
	return messageReply(ctx.account, post(guildOf(ctx.account), ctx.account, TEXT, { msg: text }));
});

/** Tells a member's guild that they entered or left a match (/guild/member-match-status). */
function memberMatchStatus(account, inMatch) {
	const g = account.stat.guild_id && guilds.get(account.stat.guild_id);
	if (g && io) for (const m of g.members) push(io, m.id, '/guild/member-match-status', { nickname: nick(account), status: inMatch ? 1 : 0 });
}

module.exports = { guilds, join, addXp, memberMatchStatus, friendlyResult, onFriendlyMatch: null, watchable: (account) => !!account.match };
