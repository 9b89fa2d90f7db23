// Stand-in for the game server's start: the render profile it picks for a device.
const { route } = require('../api');

/** The slow profile for a device with under 2 GB of memory, the detailed one otherwise. */
route('GET', '/user/getDeviceProfile', (ctx) => {
	const ram = Number(ctx.body.ram || 0);
	return ram > 0 && ram < 2048
		? { result: { _id: 'low', enviro_detail: 'Low', system_quality: 'Fastest' } }
		: { result: { _id: 'high', enviro_detail: 'High', system_quality: 'Good' } };
});
