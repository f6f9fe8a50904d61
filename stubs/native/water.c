/* Stand-in for the game's native world library: the water, lava, rain and fire pass. */
#include <math.h>
#include "native.h"

#define COMPRESS 0.1f    /* extra water a full cell holds per full cell above it */
#define MIN_WATER 0.0001f
#define MIN_FLOW 0.005f
#define LAVA_SLOW 0.25f  /* lava moves at this fraction of water's speed */
#define NB_CHANGES 1001
#define RAIN 0.01f       /* water a column gets per second of rain at waterSpeed 1 */
#define MACHINE_FLOW 1.0f /* water a powered water generator makes, or a powered pump lifts, a second */

static int s_nbChanges;
static unsigned s_rand = 2463534242u;

static float Random01(void)
{
	s_rand ^= s_rand << 13;
	s_rand ^= s_rand >> 17;
	s_rand ^= s_rand << 5;
	return (s_rand & 0xFFFFFF) / 16777216.0f;
}

/* type * 10000000 + cell index, as SWorldDll decodes it. */
static void AddChange(int *changes, int type, int k)
{
	if (s_nbChanges < NB_CHANGES)
		changes[s_nbChanges++] = type * 10000000 + k;
}

/* Water a cell holds under a column of `total` water shared with the cell above it. */
static float StableBelow(float total)
{
	if (total <= 1)
		return 1;
	if (total < 2 + COMPRESS)
		return (1 + total * COMPRESS) / (1 + COMPRESS);
	return (total + COMPRESS) / 2;
}

/* An open cell that is dry or holds the same liquid. */
static int CanTake(const CCell *c, const CItem_PluginData *items, unsigned lava)
{
	return !IsBlocking(c, items) && (c->m_water < MIN_WATER || (c->m_flags & FLAG_LAVA) == lava);
}

/* Plants, and minerals with grass, burn unless their item is fireproof. */
static int IsBurnable(const CCell *c, const CItem_PluginData *items)
{
	const CItem_PluginData *it = &items[c->m_contentId];
	return !it->m_isFireProof && (it->m_isPlant || (it->m_isMineral && (c->m_flags & FLAG_GRASS)));
}

/* Sets fire to the burnable neighbours of cell k, each with one chance in three. */
static void SpreadFire(CCell *grid, const CItem_PluginData *items, int k)
{
	int n[4] = { k - g_gs.y, k + g_gs.y, k - 1, k + 1 };
	for (int d = 0; d < 4; d++)
		if (IsBurnable(&grid[n[d]], items) && Random01() < 0.33f)
			grid[n[d]].m_flags |= FLAG_BURNING;
}

/* One step of the liquids: each open cell with water gives to the cell below what it can hold,
 * then evens out with its left and right neighbours, then pushes up what is over its pressure.
 * Flows are computed from the water at the start of the step. Lava is water flagged FLAG_LAVA: it
 * moves slower, never mixes with water, and turns to basalt (change type 0) next to water.
 * Rain (any rain type but 0) lands on the first obstacle below the rain row in the columns
 * closer to the cloud centre than its radius (a centre below 0 rains over the whole width), RAIN *
 * waterSpeed a second in each column. Per row, the pass writes its time, the last time lava moved
 * there (1 until then) and its number of mapped cells. Once a second of simulation, burning cells
 * ask for a fire damage tick (change type 2) if they burn, go out in water or when there is
 * nothing to burn, and spread to burnable neighbours, as lava does. A powered water generator
 * fills its cell up to 1, and a powered pump lifts the water of the cell below it into the cell
 * above it, MACHINE_FLOW a second. The lava pressure and the evaporation row play no part here. */
int DllProcessWaterMT(CCell *grid, CItem_PluginData *items, double simuTime, double simuDeltaTime, int isRaining, int yRain, int fastEvaporationYMax, float cloudCenter, int cloudRadius, float lavaPressure, float waterSpeed, int *changeCellPos, double *infiltrationTimes, double *lavaMovingTimes, short *nbCellsUpdated)
{
	(void)fastEvaporationYMax;
	(void)lavaPressure;
	if (!g_scratchF)
		return -1;
	int n = g_gs.x * g_gs.y;
	float *water = g_scratchF;
	s_nbChanges = 0;
	if (isRaining != 0 && waterSpeed > 0)
	{
		int y0 = yRain - 1 >= 1 && yRain - 1 < g_gs.y - 1 ? yRain - 1 : g_gs.y - 2;
		int x0 = cloudCenter < 0 ? 1 : (int)cloudCenter - cloudRadius + 1, x1 = cloudCenter < 0 ? g_gs.x - 2 : (int)cloudCenter + cloudRadius - 1;
		for (int x = x0 < 1 ? 1 : x0; x <= x1 && x < g_gs.x - 1; x++)
		{
			int y = y0;
			while (y > 1 && CanTake(&grid[IDX(x, y - 1)], items, 0) && grid[IDX(x, y - 1)].m_water < 0.01f)
				y--;
			if (CanTake(&grid[IDX(x, y)], items, 0))
			{
				grid[IDX(x, y)].m_water += RAIN * waterSpeed * (float)simuDeltaTime;
				grid[IDX(x, y)].m_flags &= ~FLAG_LAVA;
			}
		}
	}
	for (int k = 0; k < n; k++)
		water[k] = grid[k].m_water;
	int fireTick = floor(simuTime) != floor(simuTime - simuDeltaTime);
	for (int y = 1; y < g_gs.y - 1; y++)
	{
		infiltrationTimes[y] = simuTime;
		if (lavaMovingTimes[y] < 1.0)
			lavaMovingTimes[y] = 1.0;
	}
	for (int x = 1; x < g_gs.x - 1; x++)
		for (int y = 1; y < g_gs.y - 1; y++)
		{
			int k = IDX(x, y);
			CCell *c = &grid[k];
			unsigned lava = c->m_flags & FLAG_LAVA;
			if (fireTick && lava && c->m_water > 0.1f)
				SpreadFire(grid, items, k);
			if (fireTick && (c->m_flags & FLAG_BURNING))
			{
				int wet = c->m_water > 0.1f && !lava;
				if (!wet)
					SpreadFire(grid, items, k);
				if (!wet && IsBurnable(c, items))
					AddChange(changeCellPos, 2, k);
				else
					c->m_flags &= ~FLAG_BURNING;
			}
			if (c->m_flags & FLAG_WATERFALL)
				c->m_flags &= ~FLAG_WATERFALL;
			const CItem_PluginData *it = &items[c->m_contentId];
			float machine = (c->m_flags & FLAG_POWERED) ? MACHINE_FLOW * (float)simuDeltaTime : 0;
			if (it->m_isWaterGenerator && !lava && c->m_water < 1)
				water[k] += machine;
			if (it->m_isWaterPump && !(grid[k - 1].m_flags & FLAG_LAVA) && CanTake(&grid[k + 1], items, 0))
			{
				float f = water[k - 1] < machine ? water[k - 1] : machine;
				water[k - 1] -= f;
				water[k + 1] += f;
			}
			float left = c->m_water;
			if (left < MIN_WATER || IsBlocking(c, items))
				continue;
			float speed = lava ? LAVA_SLOW : 1;
			int nb[4] = { k - 1, k - g_gs.y, k + g_gs.y, k + 1 };  /* below, left, right, above */
			if (lava)
				for (int d = 0; d < 4; d++)
					if (grid[nb[d]].m_water > 0.05f && !(grid[nb[d]].m_flags & FLAG_LAVA) && !IsBlocking(&grid[nb[d]], items))
					{
						AddChange(changeCellPos, 0, k);
						break;
					}
			for (int d = 0; d < 4; d++)
			{
				CCell *o = &grid[nb[d]];
				if (left <= 0 || !CanTake(o, items, lava))
					continue;
				float f = d == 0 ? StableBelow(left + o->m_water) - o->m_water
					: d == 3 ? left - StableBelow(left + o->m_water)
					: (c->m_water - o->m_water) / 4;
				if (f > MIN_FLOW)
					f *= 0.5f;
				f *= speed;
				if (f > left)
					f = left;
				if (f < MIN_WATER)
					continue;
				if (d == 0 && o->m_water < 0.99f)
					c->m_flags |= FLAG_WATERFALL;
				water[k] -= f;
				water[nb[d]] += f;
				o->m_flags = (o->m_flags & ~FLAG_LAVA) | lava;
				if (lava)
					lavaMovingTimes[y] = simuTime;
				left -= f;
			}
		}
	for (int y = 0; y < g_gs.y; y++)
		nbCellsUpdated[y] = 0;
	for (int k = 0; k < n; k++)
	{
		CCell *c = &grid[k];
		if (c->m_water != water[k])
		{
			c->m_water = water[k] < MIN_WATER ? 0 : water[k];
			if (c->m_water == 0 && !IsBlocking(c, items))
				c->m_flags &= ~(FLAG_LAVA | FLAG_WATERFALL);
		}
		nbCellsUpdated[k % g_gs.y] += (c->m_flags & FLAG_MAPPED) != 0;
	}
	return s_nbChanges;
}
