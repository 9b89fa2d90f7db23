// Stand-in for the game server's accounts: guest accounts, logins, consent, heartbeat, stats, push and analytics.
const { ApiError, route } = require('../api');
const state = require('../state');

const MAX_ANALYTICS = 1000;
/** The store's public key that billing starts with on the device. */
const BILLING_KEY = process.env.BILLING_KEY || 'stand-in-billing-key';
const analytics = [];

function loginReply(account) {
	return { result: { daily_rewards: -1 }, user: account.user, stat: account.stat, headers: { token: account.accessToken, 'android-key': BILLING_KEY } };
}

route('POST', '/user/guest', (ctx) => ({ result: { token: state.createGuest(ctx.body).guestToken } }), { open: true });

route('POST', '/user/login/guest', (ctx) => {
	const account = state.byGuestToken(ctx.headers['belneza-guest-token']);
	if (!account) throw new ApiError(404, 'ID_ERROR_USER_NOT_FOUND');
	return loginReply(state.login(account, ctx.body));
}, { open: true });

route('POST', '/user/login/token', (ctx) => loginReply(state.login(ctx.account, ctx.body)));

route('POST', '/user/consent', (ctx) => {
	ctx.account.user.require_consent = false;
	return { result: ctx.account.user, user: ctx.account.user };
});

route('GET', '/user/heartbeat', () => ({}));

route('GET', '/user/stat', (ctx) => ({ stat: ctx.account.stat }));
route('GET', '/stats', (ctx) => ({ result: ctx.account.stat, stat: ctx.account.stat }));

route('POST', '/user/set-push', (ctx) => {
	ctx.account.user.push_token = ctx.body.push_token;
	return { user: ctx.account.user };
});

route('POST', '/analytics', (ctx) => {
	analytics.push(Object.assign({ user_id: ctx.account.user._id, at: Date.now() }, ctx.body));
	if (analytics.length > MAX_ANALYTICS) analytics.shift();
	return {};
});
