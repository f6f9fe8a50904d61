/* Stand-in for the game's native world library: the lighting pass. */
#include "native.h"

#define FADE 20        /* lost per pass by light that nothing feeds any more (flashes) */
#define ATT_OPEN 14    /* lost per cell through open cells */
#define ATT_BLOCK 50   /* lost per cell through blocks */

/* No background surface, no backwall and no block. */
static int IsOpen(const CCell *c, const CItem_PluginData *items)
{
	return (c->m_flags >> BG_SHIFT) == 0 && !IsBlocking(c, items);
}

static void Raise(int *v, int r, int g, int b)
{
	if (r > v[0]) v[0] = r;
	if (g > v[1]) v[1] = g;
	if (b > v[2]) v[2] = b;
}

/* Relights the cells of [posMin, posMax) outside the skip rect. Each cell takes the brightest of
 * its own sources (sun, item light, lava, fire), its light of the last pass less FADE, and its
 * neighbours' light less the attenuation of the cell. Two sweeps, forward then backward, carry
 * light across the square in one call. The sun lights the open cells from sunLightYMax up (the
 * sky), and below it, down to sunLightYMin, the open cells under an open column. */
int DllProcessLightingSquare(CCell *grid, CItem_PluginData *items, int2 posMin, int2 posMax, float sunlight, RectInt skip, int sunLightYMin, int sunLightYMax)
{
	if (!g_scratchA)
		return -1;
	if (posMin.x < 1) posMin.x = 1;
	if (posMin.y < 1) posMin.y = 1;
	if (posMax.x > g_gs.x - 1) posMax.x = g_gs.x - 1;
	if (posMax.y > g_gs.y - 1) posMax.y = g_gs.y - 1;
	int sun = sunlight < 0 ? 0 : sunlight > 255 ? 255 : (int)sunlight;
	int yTop = sunLightYMax - 1 < g_gs.y - 1 ? sunLightYMax - 1 : g_gs.y - 1;
	int *sunBottom = g_scratchA;
	for (int x = posMin.x; x < posMax.x; x++)
	{
		int y = yTop;
		while (y >= sunLightYMin && y >= 0 && IsOpen(&grid[IDX(x, y)], items))
			y--;
		sunBottom[x] = y + 1;
	}
	for (int pass = 0; pass < 2; pass++)
	{
		int d = pass ? -1 : 1;
		for (int x = pass ? posMax.x - 1 : posMin.x; x >= posMin.x && x < posMax.x; x += d)
			for (int y = pass ? posMax.y - 1 : posMin.y; y >= posMin.y && y < posMax.y; y += d)
			{
				if (x >= skip.x && x < skip.x + skip.width && y >= skip.y && y < skip.y + skip.height)
					continue;
				CCell *c = &grid[IDX(x, y)];
				const CItem_PluginData *it = &items[c->m_contentId];
				int v[3] = { c->m_light.r - FADE, c->m_light.g - FADE, c->m_light.b - FADE };
				if (y > yTop ? IsOpen(c, items) : y >= sunBottom[x])
					Raise(v, sun, sun, sun);
				/* Electric lights (consumers) shine only when powered. */
				if (it->m_electricValue >= 0 || (c->m_flags & FLAG_POWERED))
					Raise(v, it->m_light.r, it->m_light.g, it->m_light.b);
				if ((c->m_flags & FLAG_LAVA) && c->m_water > 0.1f)
					Raise(v, 255, 110, 20);
				if (c->m_flags & FLAG_BURNING)
					Raise(v, 255, 160, 60);
				int att = IsBlocking(c, items) ? ATT_BLOCK : ATT_OPEN;
				const CCell *n[4] = { c - g_gs.y, c + g_gs.y, c - 1, c + 1 };
				for (int k = 0; k < 4; k++)
					Raise(v, n[k]->m_light.r - att, n[k]->m_light.g - att, n[k]->m_light.b - att);
				c->m_light.r = (unsigned char)(v[0] < 0 ? 0 : v[0]);
				c->m_light.g = (unsigned char)(v[1] < 0 ? 0 : v[1]);
				c->m_light.b = (unsigned char)(v[2] < 0 ? 0 : v[2]);
			}
	}
	return 0;
}
