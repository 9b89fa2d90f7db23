// Stand-in for the game server's per-account data read at login: inventory, achievements, mailbox,
// settings and tutorial steps, and a match to reconnect to.
const { route } = require('../api');
const state = require('../state');

route('GET', '/inventory', (ctx) => ({ result: ctx.account.inventory }));

route('GET', '/achievements', (ctx) => ({ result: require('./mail').achievements(ctx.account, false) }));

route('GET', '/gifts', (ctx) => {
	const season = state.season();
	return {
		result: {
			gifts: require('./mail').mailbox(ctx.account),
			news: require('./mail').news(),
			pvp_info_result: { currentSeason: season.number, start_time: season.start, end_time: season.end, user_rank: state.rank(ctx.account), guild_rank: 0 },
		},
	};
});

route('GET', '/settings', (ctx) => ({ result: ctx.account.settings }));

function completeSteps(account, ids) {
	for (const id of ids) {
		if (id && !account.settings.fte.includes(id)) account.settings.fte.push(id);
	}
	return { result: account.settings };
}

route('POST', '/fte/checkpoint', (ctx) => completeSteps(ctx.account, [ctx.body.fte_id]));

route('POST', '/fte/batchUpdateFte', (ctx) => completeSteps(ctx.account, ctx.body.fte_list || []));

route('GET', '/match/reconnect', (ctx) => ({ result: ctx.account.match }));
