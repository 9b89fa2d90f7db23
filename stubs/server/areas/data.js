// Stand-in for the game server's file host: the game data file, and the localization files gzipped
// (loc_<lang>.json.gzip), from 002_Hail/Assets/Data.
const fs = require('fs');
const path = require('path');
const zlib = require('zlib');
const { DATA_DIR } = require('../api');

module.exports = function data(app) {
	app.get('/data/:file', (req, res, next) => {
		const loc = /^(loc_[a-z-]+\.json)\.gzip$/.exec(req.params.file);
		const file = path.join(DATA_DIR, loc ? loc[1] : req.params.file);
		if ((!loc && req.params.file !== 'gamedata.json') || !fs.existsSync(file)) return next();
		if (!loc) return res.type('json').send(fs.readFileSync(file));
		res.type('application/gzip').send(zlib.gzipSync(fs.readFileSync(file)));
	});
};
