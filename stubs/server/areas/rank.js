// Stand-in for the game server's leaderboards: players and guilds ranked by trophies, over every
// account the server holds (global) or those of the caller's country (local), and the season before.
const { route } = require('../api');
const state = require('../state');
const cards = require('./cards');

const TOP = 200;

/** Keeps each account's trophies of the season that ended when a new one began. */
function rollSeason(account) {
	const season = state.season().number;
	if (account.stat.pvp_season === season) return;
	account.previousSeason = { season: season - 1, trophies: account.stat.trophies };
	account.stat.pvp_season = season;
}

/** Ranks rows by score, highest first; equal scores share a place. */
function ranked(rows) {
	rows.sort((a, b) => b.trophies - a.trophies);
	rows.forEach((row, i) => {
		row.rank = i > 0 && rows[i - 1].trophies === row.trophies ? rows[i - 1].rank : i + 1;
	});
	return rows;
}

function userRow(account, trophies) {
	const s = account.stat;
	return {
		id: account.user.nickname, ref_id: account.user._id, trophies, level: s.level,
		guild_id: s.guild_id || null, guild_name: s.guild_name || null, guild_icon: s.guild_icon || null, fb_id: null,
		online_status: account.accessToken ? 1 : 0, match_status: account.match ? 1 : 0,
	};
}

/** The board of the given accounts by a score, the top rows and the caller's own row. */
function board(accounts, caller, score) {
	const rows = ranked(accounts.filter((a) => score(a) !== null).map((a) => userRow(a, score(a))));
	return { user: rows.find((r) => r.ref_id === caller.user._id) || null, top: rows.slice(0, TOP) };
}

function all() {
	const list = [...state.accounts.values()];
	list.forEach(rollSeason);
	return list;
}

function local(caller) {
	return all().filter((a) => (a.user.country || null) === (caller.user.country || null));
}

const trophies = (a) => a.stat.trophies;
const previous = (a) => (a.previousSeason && a.previousSeason.season === state.season().number - 1 ? a.previousSeason.trophies : null);

/** Guilds from their members' accounts: a guild's trophies are the sum of its members'. */
function guilds(accounts) {
	const max = cards.constant(cards.gamedata(), 'guild_max_members', 0);
	const byId = new Map();
	for (const a of accounts) {
		const s = a.stat;
		if (!s.guild_id) continue;
		const g = byId.get(s.guild_id) || { id: s.guild_id, ref_id: s.guild_id, guild_name: s.guild_name, guild_icon: s.guild_icon, level: s.guild_level, trophies: 0, tot_users: 0, max_users: max };
		g.trophies += s.trophies;
		g.tot_users++;
		byId.set(s.guild_id, g);
	}
	return { leaderboard: ranked([...byId.values()]).slice(0, TOP) };
}

route('GET', '/leaderboards/global/user', (ctx) => {
	const accounts = all();
	return { result: { current: board(accounts, ctx.account, trophies), previous: board(accounts, ctx.account, previous) } };
});

route('GET', '/leaderboards/global/previous/user', (ctx) => ({ result: board(all(), ctx.account, previous) }));

route('GET', '/leaderboards/local/user', (ctx) => ({ result: board(local(ctx.account), ctx.account, trophies) }));

route('GET', '/leaderboards/global/guild', () => ({ result: guilds(all()) }));

route('GET', '/leaderboards/local/guild', (ctx) => ({ result: guilds(local(ctx.account)) }));

module.exports = { ranked, userRow, guilds };
