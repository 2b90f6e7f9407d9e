// The World Magnetic Model search behind the geomag_search stand-in (geomag_search.cs), which runs
// it with node. Arguments: latMin latMax lon altitude(km) magStr month day year. It steps the
// latitude from latMin to latMax and prints, one per line, the latitudes where the total field
// intensity (nT) of the World Magnetic Model (npm geomagnetism) on that date equals magStr.
'use strict';
const geomagnetism = require('geomagnetism');
const [latMin, latMax, lon, alt, magStr, month, day, year] = process.argv.slice(2).map(Number);
const model = geomagnetism.model(new Date(Date.UTC(year, month - 1, day)), { allowOutOfBoundsModel: true });
const step = 0.01;
const excess = lat => model.point([lat, lon, alt]).f - magStr;

let lat = Math.min(latMin, latMax);
let prev = excess(lat);
for (let next = lat + step; next <= Math.max(latMin, latMax) + 1e-9; next += step) {
    const cur = excess(next);
    if (prev === 0 || prev * cur < 0)
        console.log((lat + step * prev / (prev - cur)).toFixed(2));
    lat = next;
    prev = cur;
}
