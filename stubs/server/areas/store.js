// Stand-in for the game server's store: the products and the prism card shop from the game data,
// purchases paid in gold, gems or prism (a real-money one is refused: no payment can be had here),
// chests with timers and the free chest, stamp events, subscriptions and gems to gold.
const { ApiError, route } = require('../api');
const cards = require('./cards');

const DAY = 24 * 3600;
const CHEST_SLOTS = 4;
const CHEST_SECONDS = Number(process.env.CHEST_SECONDS || 0);
const SOFT = 0, HARD = 1, CHEST = 2, CARD = 3, PRISM = 4, IAP = 19;
const STAMP_COUNTERS = { essence: 'sc_count', vault: 'hc_count', store_chest: 'chest_count' };

const now = () => Math.floor(Date.now() / 1000);

/** The account's store state: bought products, the prism shop, stamp events, the free chest's tokens
 * and the won chests that fill the player's slots. */
function store(account) {
	cards.ensure(account);
	if (!account.store) {
		const gd = cards.gamedata();
		account.store = {
			bought: [],
			prism: null,
			stamps: (gd.stamp_events || []).map((e) => ({ e_id: e._id, hc_count: 0, sc_count: 0, chest_count: 0 })),
			free: { used: 0, since: now() },
			chests: [],
		};
	}
	return account.store;
}

function products(gd) {
	return gd.products || [];
}

function product(gd, id) {
	const p = products(gd).find((x) => x._id === id);
	if (!p) throw new ApiError(404, 'ID_ERROR_PRODUCT_NOT_FOUND');
	return p;
}

/** Free tokens refill one per token_refresh hours, up to max. */
function freeTokens(account, p) {
	const s = store(account).free;
	const max = p.tokens ? p.tokens.max : 0;
	const refill = Math.floor((now() - s.since) / Math.max(1, p.token_refresh * 3600));
	const left = Math.min(max, max - s.used + refill);
	// inventory: the tokens held in the inventory (none here); c: the free tokens left. The client adds them.
	return { inventory: 0, c: left, e_at: left < max ? s.since + (refill + 1) * p.token_refresh * 3600 : 0, max, used_count: s.used };
}

function productView(account, gd, p) {
	const view = Object.assign({}, p, { bought: p.one_time_only && store(account).bought.includes(p._id) });
	if (p.category === 'free_chest') view.tokens = freeTokens(account, p);
	return view;
}

function stampEvents(account, gd) {
	return store(account).stamps.map((s) => Object.assign({}, s, { config: (gd.stamp_events || []).find((e) => e._id === s.e_id) }));
}

/** Takes a price in a currency; gems spend the earned ones before the bought ones. */
function pay(account, currency, price) {
	const stat = account.stat;
	if (currency === SOFT) {
		if (stat.soft < price) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_SOFT_CURRENCY');
		stat.soft -= price;
	} else if (currency === HARD) {
		if (stat.premium + stat.iap < price) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_HARD_CURRENCY');
		const fromPremium = Math.min(stat.premium, price);
		stat.premium -= fromPremium;
		stat.iap -= price - fromPremium;
	} else if (currency === PRISM) {
		if (stat.prism < price) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_PRISM_CURRENCY');
		stat.prism -= price;
	} else {
		throw new ApiError(402, 'ID_PURCHASE_NOT_COMPLETED');
	}
}

function pick(list) {
	return list[Math.floor(Math.random() * list.length)];
}

/** A chest's drops: its gold, its guaranteed cards per rarity, the rest of its cards at random,
 * all from cards unlocked in the player's league. */
function rollChest(account, gd, chest) {
	const pool = gd.cards.filter((c) => c.t !== 'TOWER' && c.t !== 'SPECIAL' && c.d === 0 && c.u <= account.stat.league);
	const counts = {};
	const guaranteed = chest.g_rar || [];
	let left = chest.t_cards || 0;
	guaranteed.forEach((n, rarity) => {
		const ofRarity = pool.filter((c) => c.rarity === rarity);
		for (let i = 0; i < n && left > 0 && ofRarity.length; i++, left--) {
			const id = pick(ofRarity).id;
			counts[id] = (counts[id] || 0) + 1;
		}
	});
	for (; left > 0 && pool.length; left--) {
		const id = pick(pool).id;
		counts[id] = (counts[id] || 0) + 1;
	}
	const drops = Object.entries(counts).filter(([, n]) => n > 0).map(([key, value]) => ({ type: CARD, key, value }));
	if (Number(chest.sc) > 0) drops.unshift({ type: SOFT, key: 'sc', value: Number(chest.sc) });
	return drops;
}

function grant(account, drops) {
	for (const d of drops) {
		if (d.type === SOFT) account.stat.soft += d.value;
		else if (d.type === HARD) account.stat.premium += d.value;
		else if (d.type === PRISM) account.stat.prism += d.value;
		else if (d.type === CARD) cards.addCopies(account, d.key, d.value);
	}
	return drops;
}

function productDrops(account, gd, p) {
	const drops = (p.items || []).filter((d) => d.type !== CHEST).map((d) => Object.assign({}, d));
	if (p.payload && p.payload.chest) drops.push(...rollChest(account, gd, p.payload.chest));
	return grant(account, drops);
}

function reply(account, result) {
	return Object.assign({ result, stat: account.stat, inventory: account.inventory }, cards.envelope(account));
}

function chestTimer(account, productId) {
	return account.inventory.tokens.find((t) => t.ref_id === productId);
}

/** A chest opened by its timer, run out or paid off in gems, leaves its slot. */
function takeTimer(account, timer) {
	account.inventory.tokens.splice(account.inventory.tokens.indexOf(timer), 1);
	const chests = store(account).chests;
	if (chests.includes(timer.ref_id)) chests.splice(chests.indexOf(timer.ref_id), 1);
}

/** A won match's chest while a slot is free: the game data's PvP chests of the player's league in
 * turn, win after win. */
function dropChest(account) {
	const chests = store(account).chests;
	const list = products(cards.gamedata()).filter((p) => p._id.startsWith('pvp_chest_') && p.payload.league === account.stat.league);
	if (chests.length >= CHEST_SLOTS || !list.length) return null;
	chests.push(list[(account.stat.total_wins - 1) % list.length]._id);
	return chests[chests.length - 1];
}

route('GET', '/store', (ctx) => {
	const gd = cards.gamedata();
	const list = products(gd).map((p) => productView(ctx.account, gd, p));
	return reply(ctx.account, { products: list, prism_shop: prismShop(ctx.account, gd), stamp_events: stampEvents(ctx.account, gd) });
});

route('GET', '/products', (ctx) => {
	const gd = cards.gamedata();
	return { result: { products: products(gd).map((p) => productView(ctx.account, gd, p)) } };
});

/** Buys a product: a free chest's token (the free chest is had by its tokens only) or, with
 * free_token, a finished chest timer pays; else its price. A real-money product needs a receipt
 * that a store has paid, which none here can be. */
route('POST', '/products/buy', (ctx) => {
	const account = ctx.account;
	const gd = cards.gamedata();
	const p = product(gd, ctx.body.productId);
	const s = store(account);
	if (p.one_time_only && s.bought.includes(p._id)) throw new ApiError(400, 'ID_STORE_SOLDOUT');
	if (ctx.body.free_token === true || ctx.body.free_token === 'true' || p.category === 'free_chest') {
		const timer = chestTimer(account, p._id);
		if (timer && timer.e_at <= now()) {
			takeTimer(account, timer);
		} else if (p.category === 'free_chest' && freeTokens(account, p).c > 0) {
			if (s.free.used === 0) s.free.since = now();
			s.free.used++;
		} else {
			throw new ApiError(400, 'ID_ERROR_NO_FREE_TOKEN');
		}
	} else if (p.currencyType === IAP) {
		throw new ApiError(402, 'ID_PURCHASE_NOT_COMPLETED');
	} else {
		pay(account, p.currencyType, p.price);
	}
	if (p.one_time_only) s.bought.push(p._id);
	const counter = STAMP_COUNTERS[p.category];
	if (counter) s.stamps.forEach((e) => e[counter]++);
	const result = { drops: productDrops(account, gd, p) };
	if (p.category === 'free_chest') result.tokens = freeTokens(account, p);
	return reply(account, result);
});

/** Starts a chest's unlock timer: token_refresh hours, or CHEST_SECONDS seconds when that is set. */
route('POST', '/products/timer/start', (ctx) => {
	const account = ctx.account;
	const p = product(cards.gamedata(), ctx.body.product_id);
	if (chestTimer(account, p._id)) throw new ApiError(400, 'ID_ERROR_CHEST_TIMER_RUNNING');
	account.inventory.tokens.push({ id: ctx.body.recipe_id || p.recipe_name, ref_id: p._id, e_at: now() + (CHEST_SECONDS || Math.round(p.token_refresh * 3600)), used_count: 0 });
	return { inventory: account.inventory };
});

/** Opens a chest whose timer runs, for gems in proportion to the time left. */
route('POST', '/products/chest/timer/buy', (ctx) => {
	const account = ctx.account;
	const gd = cards.gamedata();
	const p = product(gd, ctx.body.productId);
	const timer = chestTimer(account, p._id);
	if (!timer) throw new ApiError(400, 'ID_ERROR_CHEST_TIMER_NOT_STARTED');
	const left = Math.max(0, timer.e_at - now());
	pay(account, HARD, Math.min(p.price, Math.ceil(p.price * left / Math.max(1, p.token_refresh * 3600))));
	takeTimer(account, timer);
	return reply(account, { drops: productDrops(account, gd, p) });
});

/** A subscription pays its drops once a day while it runs; subscriptions are bought with real money only. */
route('POST', '/products/subscription/claim', (ctx) => {
	const account = ctx.account;
	const gd = cards.gamedata();
	const p = product(gd, ctx.body.product_id);
	const sub = (store(account).subscriptions || {})[p._id];
	if (!sub || sub.expires_at <= now()) throw new ApiError(400, 'ID_ERROR_SUBSCRIPTION_NOT_ACTIVE');
	if (sub.next_claim > now()) throw new ApiError(400, 'ID_ERROR_SUBSCRIPTION_ALREADY_CLAIMED');
	sub.next_claim = now() + DAY;
	return reply(account, { drops: productDrops(account, gd, p), next_claim: sub.next_claim });
});

/** The prism card shop: a slot per game data row, its card drawn from the cards of the player's
 * league with the row's rarity, restocked every prism_refresh hours. */
function prismShop(account, gd, force) {
	const s = store(account);
	const config = gd.prism_shop;
	if (!config) return null;
	if (!s.prism || force || s.prism.expires_at <= now()) {
		const pool = gd.cards.filter((c) => c.t !== 'TOWER' && c.t !== 'SPECIAL' && c.d === 0 && c.u <= account.stat.league);
		s.prism = {
			_pid: 'prism_' + now(),
			expires_at: now() + config.refresh_hours * 3600,
			p_count: s.prism && force ? s.prism.p_count + 1 : 0,
			price: config.refresh_price,
			products: config.slots.map((slot, i) => {
				const ofRarity = pool.filter((c) => c.rarity === slot.rarity);
				return { _uid: i, type: CARD, key: ofRarity.length ? pick(ofRarity).id : '', value: 1, price: slot.price, max_qty: slot.max_qty, price_multi: slot.price * slot.max_qty, bought: false, multi: false };
			}).filter((item) => item.key),
		};
	}
	return s.prism;
}

route('GET', '/products/prism/get', (ctx) => ({ result: prismShop(ctx.account, cards.gamedata()) }));

route('GET', '/products/prism/refresh', (ctx) => {
	const gd = cards.gamedata();
	pay(ctx.account, HARD, prismShop(ctx.account, gd).price);
	return reply(ctx.account, prismShop(ctx.account, gd, true));
});

/** Buys one copy of a shop card, or with multi every copy left at the multiple price, in gold. */
route('POST', '/products/prism/item/buy', (ctx) => {
	const account = ctx.account;
	const gd = cards.gamedata();
	const shop = prismShop(account, gd);
	const item = shop.products.find((x) => x._uid === Number(ctx.body._uid));
	if (!item) throw new ApiError(404, 'ID_ERROR_PRODUCT_NOT_FOUND');
	if (item.max_qty <= 0) throw new ApiError(400, 'ID_STORE_SOLDOUT');
	const owned = account.cards.find((c) => c.id === item.key);
	if (owned && cards.isMaxStack(gd, owned)) throw new ApiError(400, 'ID_STORE_MAXSTACK');
	const multi = ctx.body.multi === true || ctx.body.multi === 'true';
	const count = multi ? item.max_qty : 1;
	pay(account, SOFT, multi ? item.price_multi : item.price);
	cards.addCopies(account, item.key, count);
	item.max_qty -= count;
	item.price_multi = item.price * item.max_qty;
	item.bought = item.max_qty <= 0;
	return reply(account, shop);
});

/** Gems to gold: qty gold for ceil(qty / currency_conversion_soft) gems. */
route('POST', '/products/essence', (ctx) => {
	const account = ctx.account;
	const qty = Math.floor(Number(ctx.body.qty));
	if (!(qty > 0)) throw new ApiError(400, 'ID_ERROR_INVALID_QUANTITY');
	pay(account, HARD, Math.ceil(qty / cards.constant(cards.gamedata(), 'currency_conversion_soft', 1)));
	account.stat.soft += qty;
	return { stat: account.stat };
});

/** Rewarded videos only play on phones: none is ever ready here. */
route('POST', '/products/video-ad/ready', () => {
	throw new ApiError(400, 'ID_VIDEO_NOT_AVAILABLE');
});

/** Claims a stamp event's reward for a counter that reached its goal: the reward product's drops. */
route('POST', '/stamp-event/claim', (ctx) => {
	const account = ctx.account;
	const gd = cards.gamedata();
	const counter = ctx.body.type;
	const state = store(account).stamps.find((e) => e.e_id === ctx.body.eventId);
	const config = state && (gd.stamp_events || []).find((e) => e._id === state.e_id);
	if (!config || !['hc_count', 'sc_count', 'chest_count'].includes(counter)) throw new ApiError(404, 'ID_ERROR_EVENT_NOT_FOUND');
	if (!(config[counter] > 0) || state[counter] < config[counter]) throw new ApiError(400, 'ID_ERROR_REWARD_NOT_READY');
	state[counter] -= config[counter];
	const reward = product(gd, config[counter.replace('_count', '_reward')]);
	return reply(account, { stamp_events: stampEvents(account, gd), drops: productDrops(account, gd, reward) });
});

module.exports = { store, productDrops, dropChest };
