// Stand-in for the game server's cards and decks: each account's collection, its decks and the
// selected one, card level-ups by the game data's rules. A new account gets the starter deck.
const fs = require('fs');
const path = require('path');
const { ApiError, route, DATA_DIR } = require('../api');

const DECK_COUNT = 3;
const DECK_SIZE = 8;
const RARITY = ['com', 'rar', 'epi', 'leg'];

function gamedata() {
	return JSON.parse(fs.readFileSync(path.join(DATA_DIR, 'gamedata.json'), 'utf8'));
}

function constant(gd, id, fallback) {
	const row = gd.constants.find((c) => c.id === id);
	return row ? Number(row.value) : fallback;
}

/** Gives a new account its starting currencies, the starter deck, the first league's unlocks and
 * the cards released for it. */
function ensure(account) {
	if (account.cards) return account;
	const gd = gamedata();
	const starter = gd.pvp_decks[0];
	const released = gd.cards.filter((c) => c.d === 0 && c.u <= 1 && c.t !== 'TOWER' && c.t !== 'SPECIAL').map((c) => c.id);
	const ids = new Set([...starter.cards, ...starter.towers, ...gd.pvp_leagues[0].unl, ...released]);
	account.cards = [...ids].map((id) => ({ id, level: 1, acc: 0 }));
	const abilities = gd.pvp_leagues[0].unl.filter((id) => cardType(gd, id) === 'SPECIAL');
	account.deck = { selected_deck: 0, decks: [] };
	for (let i = 0; i < DECK_COUNT; i++) {
		account.deck.decks.push({ id: i, name: '', cards: [...starter.cards], towers: [...starter.towers], abilities: abilities.slice(0, 1) });
	}
	account.stat.soft += constant(gd, 'start_soft_currency', 0);
	account.stat.premium += constant(gd, 'start_hard_currency', 0);
	return account;
}

function cardType(gd, id) {
	const card = gd.cards.find((c) => c.id === id);
	return card ? card.t : null;
}

/** The envelope fields that carry an account's cards and decks. */
function envelope(account) {
	ensure(account);
	return { cards: { cards: account.cards }, deck: account.deck };
}

/** Adds copies of a card; a card not owned yet joins at level 1. */
function addCopies(account, id, count) {
	ensure(account);
	let card = account.cards.find((c) => c.id === id);
	if (!card) {
		card = { id, level: 1, acc: 0 };
		account.cards.push(card);
	}
	card.acc += count;
	return card;
}

function requirement(gd, table, level, rarity) {
	const row = gd[table].find((r) => r.level === level);
	return row ? row['req_' + RARITY[rarity]] : -1;
}

/** True when the card's copies cover every level left plus the rarity's overdraft. */
function isMaxStack(gd, card) {
	const rarity = gd.cards.find((c) => c.id === card.id).rarity;
	let need = constant(gd, 'card_overdraft_limit_' + ['common', 'rare', 'epic', 'legendary'][rarity], 0);
	for (let level = card.level + 1; requirement(gd, 'card_level_requirements', level, rarity) >= 0; level++) {
		need += requirement(gd, 'card_level_requirements', level, rarity);
	}
	return card.acc >= need;
}

function checkDeck(gd, account, deck) {
	const owned = (id) => account.cards.some((c) => c.id === id);
	const cards = deck.cards || [];
	if (cards.length > DECK_SIZE) throw new ApiError(400, 'ID_ERROR_DECK_SIZE');
	if (new Set(cards).size !== cards.length) throw new ApiError(400, 'ID_ERROR_DECK_DUPLICATE_CARD');
	const slots = [[cards, (t) => t !== 'TOWER' && t !== 'SPECIAL'], [deck.towers || [], (t) => t === 'TOWER'], [deck.abilities || [], (t) => t === 'SPECIAL']];
	for (const [ids, fits] of slots) {
		for (const id of ids) {
			if (!owned(id) || !fits(cardType(gd, id))) throw new ApiError(400, 'ID_ERROR_CARD_NOT_AVAILABLE');
		}
	}
}

route('GET', '/user/cards', (ctx) => Object.assign({ result: { cards: ensure(ctx.account).cards } }, envelope(ctx.account)));

route('GET', '/user/decks', (ctx) => Object.assign({ result: envelope(ctx.account).deck }, envelope(ctx.account)));

route('POST', '/user/update-decks', (ctx) => {
	const account = ensure(ctx.account);
	const gd = gamedata();
	const decks = ctx.body.decks || [];
	if (decks.length !== DECK_COUNT) throw new ApiError(400, 'ID_ERROR_DECK_NOT_FOUND');
	decks.forEach((deck) => checkDeck(gd, account, deck));
	account.deck.decks = decks.map((d, i) => ({ id: i, name: String(d.name || ''), cards: d.cards || [], towers: d.towers || [], abilities: d.abilities || [] }));
	// The client posts its whole deck object, the selected deck with it.
	if (ctx.body.selected_deck >= 0 && ctx.body.selected_deck < DECK_COUNT) account.deck.selected_deck = Number(ctx.body.selected_deck);
	return { deck: account.deck };
});

route('POST', '/user/update-selected-deck', (ctx) => {
	const account = ensure(ctx.account);
	const selected = Number(ctx.body.selected_deck);
	if (!account.deck.decks.some((d) => d.id === selected)) throw new ApiError(400, 'ID_ERROR_DECK_NOT_FOUND');
	account.deck.selected_deck = selected;
	return { deck: account.deck };
});

/** A level-up takes the next level's copies and gold from the game data, and gives its XP. */
route('POST', '/user/cards/level-up', (ctx) => {
	const account = ensure(ctx.account);
	const gd = gamedata();
	const card = account.cards.find((c) => c.id === ctx.body.id);
	if (!card) throw new ApiError(400, 'ID_ERROR_CARD_NOT_AVAILABLE');
	const rarity = gd.cards.find((c) => c.id === card.id).rarity;
	const next = card.level + 1;
	const copies = requirement(gd, 'card_level_requirements', next, rarity);
	const cost = requirement(gd, 'card_cost_requirements', next, rarity);
	if (copies < 0 || cost < 0) throw new ApiError(400, 'ID_ERROR_CARD_MAX_LEVEL');
	if (card.acc < copies) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_CARDS');
	if (account.stat.soft < cost) throw new ApiError(400, 'ID_ERROR_NOT_ENOUGH_SOFT_CURRENCY');
	const xpRow = gd.card_upgrade_xp.find((r) => r.level === next);
	card.acc -= copies;
	card.level = next;
	account.stat.soft -= cost;
	require('./mail').levelUp(account, xpRow ? xpRow['xp_' + RARITY[rarity]] : 0);
	return Object.assign({ result: card, stat: account.stat }, envelope(account));
});

module.exports = { ensure, envelope, addCopies, isMaxStack, gamedata, constant, cardType };
