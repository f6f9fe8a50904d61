/* Stand-in for the game's native world library: callbacks, grid size, spawn point, save offset. */
#include <stdlib.h>
#include "native.h"

CallbackDebug g_debug;
CallbackGetElecProd g_getElecProd;
int2 g_gs;
float *g_scratchF;
int *g_scratchA, *g_scratchB, *g_scratchC, *g_scratchD;

void DllSetCallbacks(CallbackDebug debug, CallbackGetElecProd getElecProd)
{
	g_debug = debug;
	g_getElecProd = getElecProd;
}

/* The passes run on the calling thread, whatever the thread count asked. */
void DllInit(int nbThreads)
{
	(void)nbThreads;
	if (g_debug)
		g_debug("- Native world library stand-in: single-threaded");
}

void DllClose(void)
{
	free(g_scratchF);
	free(g_scratchA);
	free(g_scratchB);
	free(g_scratchC);
	free(g_scratchD);
	g_scratchF = NULL;
	g_scratchA = g_scratchB = g_scratchC = g_scratchD = NULL;
}

/* The border the camera never shows plays no part in these passes. */
void DllResetSimu(int2 gs, float gridBorderNoCam)
{
	size_t n = (size_t)gs.x * gs.y;
	(void)gridBorderNoCam;
	DllClose();
	g_gs = gs;
	g_scratchF = malloc(n * sizeof(float));
	g_scratchA = malloc(n * sizeof(int));
	g_scratchB = malloc(n * sizeof(int));
	g_scratchC = malloc(n * sizeof(int));
	g_scratchD = malloc(n * sizeof(int));
}

/* Saves written by this library have nothing between the columns. */
int DllGetSaveOffset(int build, int x)
{
	(void)build;
	(void)x;
	return 0;
}

/* A cell and the one above it free, with a block below: no lava at the feet and the head dry (a
 * puddle the rain left is no bar). */
static int IsSpawnCell(CCell *grid, CItem_PluginData *items, int x, int y)
{
	if (x < 1 || x >= g_gs.x - 1 || y < 1 || y >= g_gs.y - 2)
		return 0;
	CCell *c = &grid[IDX(x, y)];
	return !IsBlocking(c, items) && !IsBlocking(c + 1, items) && !(c->m_flags & FLAG_LAVA) && c[1].m_water <= 0.01f
		&& IsBlocking(c - 1, items);
}

/* Writes the spawn cell nearest to pos (by distance) back into pos; returns 0 if there is none. */
int GetBestSpawnPoint(CCell *grid, CItem_PluginData *items, int2 *pos)
{
	int2 p = *pos, best = p;
	int bestD = -1, rMax = g_gs.x > g_gs.y ? g_gs.x : g_gs.y;
	/* Rings of growing half-size r; a ring holds no cell closer than r, so the search stops once
	 * r * r passes the best distance found. */
	for (int r = 0; r <= rMax && (bestD < 0 || r * r <= bestD); r++)
		for (int x = p.x - r; x <= p.x + r; x++)
			for (int y = p.y - r; y <= p.y + r; y += (x == p.x - r || x == p.x + r) ? 1 : 2 * r)
			{
				int d = (x - p.x) * (x - p.x) + (y - p.y) * (y - p.y);
				if ((bestD < 0 || d < bestD) && IsSpawnCell(grid, items, x, y))
				{
					bestD = d;
					best.x = x;
					best.y = y;
				}
			}
	*pos = best;
	return bestD >= 0;
}
