// Stand-in for the game server's mail and the player's own records: gifts and their claims, guild
// invites by mail, news, the daily login reward, achievements and quests from the game data, the
// options and rate-the-app settings, the nickname and a player's profile; the letters of the game
// data reach every account once, and the end of a season sends its results with a reward chest.
const { ApiError, route, push } = require('../api');
const state = require('../state');
const cards = require('./cards');
const guild = require('./guild');
const store = require('./store');

const TYPES = { sc: 0, hc: 1, chest: 2, prism: 4, recipe: 5, gem: 6, xp: 8, gxp: 9 };
const CARD = 3;

/** Turns reward rows ({key, value}) into drops and gives them to the account. */
function grant(account, rows) {
	const gd = cards.gamedata();
	return (rows || []).map((r) => {
		const value = Number(r.value !== undefined ? r.value : r.v);
		const key = r.key !== undefined ? r.key : r.k;
		const type = gd.cards.some((c) => c.id === key) ? CARD : TYPES[key];
		if (type === CARD) cards.addCopies(account, key, value);
		else if (type === TYPES.sc) account.stat.soft += value;
		else if (type === TYPES.hc) account.stat.premium += value;
		else if (type === TYPES.prism) account.stat.prism += value;
		else if (type === TYPES.xp) levelUp(account, value);
		else if (type === TYPES.gxp && account.stat.guild_id && guild.guilds.has(account.stat.guild_id)) guild.addXp(guild.guilds.get(account.stat.guild_id), value);
		return { type, key, value };
	});
}

/** Adds XP: each level reached takes the next level's XP from the game data and gives its rewards. */
function levelUp(account, xp) {
	const gd = cards.gamedata();
	account.stat.xp += xp;
	for (let next; (next = gd.player_experience.find((r) => r.level === account.stat.level + 1)) && account.stat.xp >= next.xp_req;) {
		account.stat.xp -= next.xp_req;
		account.stat.level = next.level;
		grant(account, next.rewards);
	}
}

/** The reward chest of a season's result: the tier's product, else the chest of the player's league. */
function seasonProduct(gd, stat) {
	const tier = gd.season_tiers.slice().reverse().find((t) => stat.trophies >= t.req);
	const chest = (p) => p.payload && p.payload.chest && p.payload.league === stat.league;
	return (tier && gd.products.find((p) => p._id === tier.product_reward)) || gd.products.find(chest) || null;
}

/** The account's letters: the game data's letters not yet sent, and the results of a season that ended. */
function mailbox(account) {
	const gd = cards.gamedata();
	account.mailSent = account.mailSent || [];
	for (const letter of gd.mail || []) {
		if (account.mailSent.includes(letter.uid)) continue;
		account.mailSent.push(letter.uid);
		account.gifts.push(Object.assign({}, letter, { ts: Date.now() }));
	}
	const season = state.season().number;
	account.mailSeason = account.mailSeason || season;
	if (account.mailSeason < season) {
		const result = { season: season - 1, trophies: account.stat.trophies, rank: state.rank(account) };
		const product = seasonProduct(gd, account.stat);
		account.gifts.push({
			uid: 'season_' + result.season, type: 'pvp_season', from: 'The Team', subject: 'Season ' + result.season + ' results', msg: '', ts: Date.now(),
			product_id: product ? product._id : '', items: [],
			payload: { season: result.season, trophies: result.trophies, h_trophies: result.trophies, user_rank: result.rank },
		});
		account.seasonResults = (account.seasonResults || []).concat([result]);
		account.mailSeason = season;
	}
	return account.gifts;
}

function reply(account, result) {
	return Object.assign({ result, stat: account.stat, user: account.user, inventory: account.inventory }, cards.envelope(account));
}

/** The news posts of the game data, newest first. */
function news() {
	return (cards.gamedata().news || []).slice().sort((a, b) => b.timestamp - a.timestamp);
}

const CONDITIONS = { wins: (a) => a.stat.total_wins, battles: (a) => a.stat.battles || 0, donations: (a) => a.stat.donations, daily_rewards: (a) => a.user.monthly_logins || 0 };

/** The account's achievements and quests from the game data, with progress from its stats. */
function achievements(account, guildQuests) {
	const gd = cards.gamedata();
	account.achievements = account.achievements || [];
	for (const row of gd.achievements) {
		let a = account.achievements.find((x) => x.id === row.id);
		if (!a) account.achievements.push(a = { id: row.id, claimed: false });
		const [cond, total] = Object.entries(row.conditions || {})[0] || ['', 0];
		a.total = total;
		a.progress = Math.min(total, CONDITIONS[cond] ? CONDITIONS[cond](account) : 0);
		a.completed = a.progress >= total;
	}
	const type = guildQuests ? 1 : 0;
	const list = account.achievements.filter((a) => gd.achievements.find((r) => r.id === a.id).q_type === type);
	const week = Date.UTC(new Date().getUTCFullYear(), new Date().getUTCMonth(), new Date().getUTCDate() + 7 - new Date().getUTCDay());
	return { achievements: list, quests: [{ achievements: list.filter((a) => gd.achievements.find((r) => r.id === a.id).reset_freq), expires_at: Math.floor(week / 1000) }] };
}

function claimAchievement(ctx, guildQuests) {
	const a = ctx.account;
	const list = achievements(a, guildQuests);
	const ach = list.achievements.find((x) => x.id === ctx.body.a_id);
	if (!ach) throw new ApiError(404, 'ID_ERROR_ACHIEVEMENT_NOT_FOUND');
	if (!ach.completed) throw new ApiError(400, 'ID_ERROR_ACHIEVEMENT_NOT_COMPLETED');
	if (ach.claimed) throw new ApiError(400, 'ID_ERROR_ACHIEVEMENT_CLAIMED');
	ach.claimed = true;
	const row = cards.gamedata().achievements.find((r) => r.id === ach.id);
	return reply(a, { rewards: { drops: grant(a, row.rewards) }, achievements: achievements(a, guildQuests) });
}

route('POST', '/achievements/claim', (ctx) => claimAchievement(ctx, false));

route('POST', '/achievements/guild-claim', (ctx) => claimAchievement(ctx, true));

route('GET', '/achievements/guild', (ctx) => ({ result: achievements(ctx.account, true) }));

function gift(account, uid) {
	const g = account.gifts.find((x) => x.uid === uid);
	if (!g) throw new ApiError(404, 'ID_ERROR_GIFT_NOT_FOUND');
	return g;
}

route('POST', '/gifts/claim', (ctx) => {
	const a = ctx.account;
	const g = gift(a, ctx.body.gift_uid);
	a.gifts = a.gifts.filter((x) => x !== g);
	grant(a, g.items);
	const gd = cards.gamedata();
	const product = g.product_id && gd.products.find((p) => p._id === g.product_id);
	return reply(a, { gift_uid: [g.uid], drops: product ? store.productDrops(a, gd, product) : [] });
});

route('POST', '/gifts/reply-to-guild-invite', (ctx) => {
	const a = ctx.account;
	const g = gift(a, ctx.body.gift_uid);
	a.gifts = a.gifts.filter((x) => x !== g);
	const target = guild.guilds.get(g.payload.guild_id);
	if (ctx.body.accept && String(ctx.body.accept) !== 'false') {
		if (!target) throw new ApiError(404, 'ID_ERROR_GUILD_NOT_FOUND');
		if (a.stat.guild_id) throw new ApiError(400, 'ID_ERROR_USER_ALREADY_IN_GUILD');
		guild.join(target, a);
	}
	return { stat: a.stat };
});

route('GET', '/user/checkDailyRewards', (ctx) => {
	const a = ctx.account;
	const today = Math.floor(Date.now() / 86400000);
	if (Math.floor((a.user.last_login_claimed || 0) / 86400) === today) throw new ApiError(400, 'ID_ERROR_DAILY_REWARD_CLAIMED');
	const rows = cards.gamedata().daily_login_rewards;
	// A new month's first claim starts again at day 1, as the client counts the month's logins.
	if (new Date((a.user.last_login_claimed || 0) * 1000).getUTCMonth() !== new Date().getUTCMonth()) a.user.monthly_logins = 0;
	const row = rows[(a.user.monthly_logins || 0) % rows.length];
	a.user.monthly_logins = (a.user.monthly_logins || 0) + 1;
	a.user.last_login_claimed = Math.floor(Date.now() / 1000);
	const drops = grant(a, row.daily_reward);
	// The claim counts toward the daily quests; their progress reaches the player's sockets.
	if (ctx.socket) push(ctx.socket.nsp.server, a.user._id, 'achievementUpdate', achievements(a, false));
	return reply(a, { drops });
});

route('POST', '/settings/options', (ctx) => {
	Object.assign(ctx.account.settings.options, ctx.body.options || {});
	return { result: ctx.account.settings };
});

route('GET', '/settings/rate-my-app', (ctx) => {
	ctx.account.settings.rate = true;
	return { result: ctx.account.settings };
});

route('POST', '/user/set-nickname', (ctx) => {
	const name = String(ctx.body.nickname || '').trim();
	if (!name || name.includes('#')) throw new ApiError(400, 'ID_ERROR_NICKNAME_INVALID');
	// The account's code after the name tells players of one name apart.
	ctx.account.user.nickname = state.nickname(name, ctx.account.user.shash);
	return { result: ctx.account.user, user: ctx.account.user };
});

route('POST', '/user/loadout', (ctx) => {
	let a = ctx.account;
	if (ctx.body.nickname) {
		a = [...state.accounts.values()].find((x) => x.user.nickname === ctx.body.nickname);
		if (!a) throw new ApiError(404, 'ID_ERROR_USER_NOT_FOUND');
	}
	cards.ensure(a);
	const deck = a.deck.decks[a.deck.selected_deck];
	const seasons = a.seasonResults || [];
	const last = seasons[seasons.length - 1] || {};
	const best = seasons.reduce((b, r) => (r.trophies > (b.trophies || 0) ? r : b), {});
	return {
		result: {
			user: a.user, stat: a.stat,
			pvp: {
				h_trophies: Math.max(a.highTrophies || 0, a.stat.trophies), t_wins: a.stat.total_wins, c_s_h_trophies: a.stat.trophies,
				l_s_trophies: last.trophies || 0, l_s_rank: last.rank || 0, b_s_trophies: best.trophies || 0, b_s_rank: best.rank || 0,
			},
			cards: a.cards, deck, favorite_card: deck.cards[0], rank: state.rank(a),
			guild_invites: ctx.account.stat.guild_id ? a.gifts.filter((x) => x.type === 'guild_invite').map((x) => x.payload.guild_id) : [],
		},
	};
});

module.exports = { grant, news, achievements, mailbox, levelUp };
