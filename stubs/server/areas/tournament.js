// Stand-in for the game server's tournaments: each tournament of the game data runs a week at a
// time; a player pays its entry product (or spends a free entry), drafts a deck from cards offered
// three at a time, plays until it reaches its most wins or losses, then claims the prize for its wins.
const { ApiError, route } = require('../api');
const cards = require('./cards');
const store = require('./store');
const events = require('./events');

const OPTIONS = 3;
const SOFT = 0, HARD = 1;

function tournament(account) {
	cards.ensure(account);
	if (!account.tournament) account.tournament = { a_id: null, i_id: null, draft_card_options: [], loadout: [], wins: 0, losses: 0, completed: false, i_wins_claimed: {} };
	return account.tournament;
}

function reply(account, result) {
	const gd = cards.gamedata();
	const available = (gd.tournaments || []).map((t) => {
		const r = events.run(t.id);
		return { _id: r._id, gamedata_id: t.id, start_time: r.start_time, end_time: r.end_time };
	});
	return { result: Object.assign({ available_tournaments: available }, result || tournament(account)), stat: account.stat, inventory: account.inventory };
}

function productOf(gd, id) {
	return (gd.products || []).find((p) => p._id === id) || null;
}

/** Spends one free entry (the entry product's recipe held in the inventory), or pays its price. */
function payEntry(account, product, free) {
	if (free) {
		const recipe = account.inventory.recipes.find((r) => r.id === product.recipe_name && r.qty > 0);
		if (!recipe) throw new ApiError(400, 'ID_TOURNAMENT_NO_FREE_ENTRIES');
		if (--recipe.qty <= 0) account.inventory.recipes.splice(account.inventory.recipes.indexOf(recipe), 1);
		return;
	}
	const stat = account.stat;
	if (product.currencyType === SOFT) {
		if (stat.soft < product.price) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_SOFT_CURRENCY');
		stat.soft -= product.price;
	} else if (product.currencyType === HARD) {
		if (stat.premium + stat.iap < product.price) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_HARD_CURRENCY');
		const fromPremium = Math.min(stat.premium, product.price);
		stat.premium -= fromPremium;
		stat.iap -= product.price - fromPremium;
	} else {
		throw new ApiError(402, 'ID_PURCHASE_NOT_COMPLETED');
	}
}

const regular = (gd) => gd.cards.filter((c) => c.t !== 'TOWER' && c.t !== 'SPECIAL' && c.d === 0);

/** Offers the next cards to draft; once the deck is full it takes the towers and abilities of the player's league. */
function nextOptions(account, gd) {
	const t = tournament(account);
	const pool = regular(gd).map((c) => c.id);
	if (t.loadout.length >= cards.constant(gd, 'draft_cards_total_count', 10)) {
		t.draft_card_options = [];
		gd.cards.filter((c) => (c.t === 'TOWER' || c.t === 'SPECIAL') && c.u <= account.stat.league).forEach((c) => t.loadout.push({ id: c.id, level: 1, acc: 0 }));
		return;
	}
	const options = [];
	while (options.length < Math.min(OPTIONS, pool.length)) {
		const id = pool[Math.floor(Math.random() * pool.length)];
		if (!options.includes(id)) options.push(id);
	}
	t.draft_card_options = options;
}

function leave(account) {
	Object.assign(tournament(account), { a_id: null, i_id: null, draft_card_options: [], loadout: [], wins: 0, losses: 0, completed: false });
}

route('GET', '/tournament/get', (ctx) => reply(ctx.account));

route('GET', '/tournament/join', (ctx) => {
	const gd = cards.gamedata();
	const t = tournament(ctx.account);
	if (t.a_id) throw new ApiError(400, 'ID_TOURNAMENT_ALREADY_JOINED');
	const data = (gd.tournaments || []).find((d) => events.run(d.id)._id === ctx.body.tournament_id);
	if (!data) throw new ApiError(404, 'ID_ERROR_TOURNAMENT_NOT_FOUND');
	const product = productOf(gd, data.entry_product);
	if (!product) throw new ApiError(404, 'ID_ERROR_PRODUCT_NOT_FOUND');
	payEntry(ctx.account, product, ctx.body.free_token === true || ctx.body.free_token === 'true');
	leave(ctx.account);
	Object.assign(t, { a_id: data.id, i_id: ctx.body.tournament_id });
	nextOptions(ctx.account, gd);
	return reply(ctx.account);
});

route('GET', '/tournament/draft-card', (ctx) => {
	const t = tournament(ctx.account);
	if (!t.a_id || !t.draft_card_options.includes(ctx.body.card_id)) throw new ApiError(400, 'ID_TOURNAMENT_CARD_NOT_OFFERED');
	t.loadout.push({ id: ctx.body.card_id, level: 1, acc: 0 });
	nextOptions(ctx.account, cards.gamedata());
	return reply(ctx.account);
});

/** Counts a tournament match; the tournament is over at its most wins or its most losses. */
function recordMatch(account, won) {
	const t = tournament(account);
	const data = (cards.gamedata().tournaments || []).find((d) => d.id === t.a_id);
	if (!data || t.completed) return t;
	if (won) t.wins++;
	else t.losses++;
	t.completed = t.wins >= data.max_wins || t.losses >= data.max_losses;
	return t;
}

function drops(account, gd, productId) {
	const product = productOf(gd, productId);
	return product ? store.productDrops(account, gd, product) : [];
}

/** The prize of a finished tournament: the product named by its reward and the wins, e.g. tournament_chest_3. */
route('GET', '/tournament/claim', (ctx) => {
	const gd = cards.gamedata();
	const t = tournament(ctx.account);
	if (!t.completed) throw new ApiError(400, 'ID_TOURNAMENT_NOT_COMPLETED');
	const data = gd.tournaments.find((d) => d.id === t.a_id);
	const got = drops(ctx.account, gd, data.product_reward + '_' + t.wins);
	leave(ctx.account);
	return Object.assign(reply(ctx.account, { tournament: reply(ctx.account).result, drops: { drops: got } }), cards.envelope(ctx.account));
});

/** The one-time rewards of this run at the wins reached and not claimed before. */
route('GET', '/tournament/claim-one-time-reward', (ctx) => {
	const gd = cards.gamedata();
	const t = tournament(ctx.account);
	const data = (gd.tournaments || []).find((d) => d.id === t.a_id);
	if (!data) throw new ApiError(400, 'ID_TOURNAMENT_NOT_JOINED');
	const claimed = t.i_wins_claimed[t.i_id] || 0;
	const got = [];
	(data.one_time_rewards_wins || []).forEach((wins, i) => {
		if (wins > claimed && wins <= t.wins) got.push(...drops(ctx.account, gd, data.one_time_rewards_product[i]));
	});
	t.i_wins_claimed[t.i_id] = Math.max(claimed, t.wins);
	return Object.assign(reply(ctx.account, { tournament: reply(ctx.account).result, drops: { drops: got } }), cards.envelope(ctx.account));
});

route('GET', '/tournament/quit', (ctx) => {
	leave(ctx.account);
	return reply(ctx.account);
});

module.exports = { recordMatch };
