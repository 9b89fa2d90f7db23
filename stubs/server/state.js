// Stand-in for the game server's database: accounts in memory, made by guest login.
const crypto = require('crypto');

const accounts = new Map();
const guestTokens = new Map();
const accessTokens = new Map();

function newToken() {
	return crypto.randomBytes(24).toString('hex');
}

/** The PVP season is the calendar month (UTC); season 1 is the month the server started in. With
 * SEASON_SECONDS set, a season lasts that many seconds from the server's start instead. */
const firstMonth = monthIndex(new Date());
const started = Math.floor(Date.now() / 1000);
const SEASON_SECONDS = Number(process.env.SEASON_SECONDS || 0);
function monthIndex(date) {
	return date.getUTCFullYear() * 12 + date.getUTCMonth();
}
function season(now = new Date()) {
	if (SEASON_SECONDS > 0) {
		const n = Math.floor((now.getTime() / 1000 - started) / SEASON_SECONDS);
		return { number: n + 1, start: started + n * SEASON_SECONDS, end: started + (n + 1) * SEASON_SECONDS };
	}
	const m = monthIndex(now);
	return {
		number: m - firstMonth + 1,
		start: Date.UTC(Math.floor(m / 12), m % 12, 1) / 1000,
		end: Date.UTC(Math.floor((m + 1) / 12), (m + 1) % 12, 1) / 1000,
	};
}

const PROFILE_FIELDS = ['tz', 'platform', 'push_token', 'lang', 'country', 'device_config'];

function updateProfile(account, body) {
	for (const field of PROFILE_FIELDS) {
		if (body && body[field] !== undefined && body[field] !== null) account.user[field] = body[field];
	}
}

/** A nickname in the form the client reads: the name, '#' and the account's code (its shash). */
function nickname(name, shash) {
	return name + '#' + shash;
}

/** A new guest account: its user, stats, inventory, settings and mailbox. */
function createGuest(body) {
	const id = crypto.randomBytes(12).toString('hex');
	const now = Math.floor(Date.now() / 1000);
	const account = {
		guestToken: newToken(),
		accessToken: null,
		user: { _id: id, nickname: nickname('Player' + id.slice(0, 8), id.slice(0, 8)), guest: true, require_consent: false, created_at: now, last_login: 0, tags: [], shash: id.slice(0, 8), fy_id: id },
		stat: {
			level: 1, xp: 0, soft: 0, premium: 0, iap: 0, prism: 0, v_pts: 0, trophies: 0, league: 1, highest_league: 1,
			total_wins: 0, total_three_stars_wins: 0, donations: 0, pvp_streak: 0, pvp_season: season().number, guild_level: 1,
		},
		inventory: { id, gems: [], recipes: [], potions: [], tokens: [] },
		settings: { lang: (body && body.lang) || 'en', fte: [], rate: false, options: { music: 1, sfx: 1, ambience: 1 } },
		achievements: [],
		quests: [],
		gifts: [],
		news: [],
		match: null,
	};
	updateProfile(account, body);
	accounts.set(id, account);
	guestTokens.set(account.guestToken, account);
	return account;
}

/** Logs an account in: a fresh access token replaces the one before. */
function login(account, body) {
	if (account.accessToken) accessTokens.delete(account.accessToken);
	account.accessToken = newToken();
	accessTokens.set(account.accessToken, account);
	updateProfile(account, body);
	account.user.last_login = Math.floor(Date.now() / 1000);
	return account;
}

/** 1-based place of the account among all accounts by trophies. */
function rank(account) {
	let place = 1;
	for (const other of accounts.values()) {
		if (other.stat.trophies > account.stat.trophies) place++;
	}
	return place;
}

module.exports = {
	accounts,
	createGuest,
	login,
	nickname,
	rank,
	season,
	byGuestToken: (token) => guestTokens.get(token) || null,
	byAccessToken: (token) => accessTokens.get(token) || null,
};
