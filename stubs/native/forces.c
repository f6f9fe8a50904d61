/* Stand-in for the game's native world library: the forces pass. */
#include <string.h>
#include "native.h"

/* Index of the neighbour of cell p in direction d (0 below, 1 left, 2 right, 3 above), or -1 off
 * the grid. */
static int Neighbour(int p, int d)
{
	int x = p / g_gs.y, y = p % g_gs.y;
	if (d == 0) return y > 0 ? p - 1 : -1;
	if (d == 1) return x > 0 ? p - g_gs.y : -1;
	if (d == 2) return x < g_gs.x - 1 ? p + g_gs.y : -1;
	return y < g_gs.y - 1 ? p + 1 : -1;
}

/* Adds a load going from cell p to its neighbour in direction d to the force of their shared
 * edge: positive toward -x or -y (down, left), negative toward +x or +y. */
static void AddForce(CCell *grid, int p, int d, float load)
{
	if (d == 0) grid[p].m_forceY += load;
	else if (d == 1) grid[p].m_forceX += load;
	else if (d == 2) grid[p + g_gs.y].m_forceX -= load;
	else grid[p + 1].m_forceY -= load;
}

/* Carries the weight of the listed cells (packed x * Gs.y + y) to the ground. A listed cell next
 * to a support (a cell receiving forces that is not listed, the cell below first) is at distance
 * 0; the others take their distance through listed neighbours. From the farthest cells inward,
 * each cell hands its weight plus what it carries to the support, else to its neighbour below if
 * it is one step nearer, else shared among its nearer neighbours, and the load is added to the
 * force of each edge it crosses. Cells with no way to a support keep their load. */
int DllProcessForces(CCell *grid, CItem_PluginData *items, int *cellsWithForces, int nbCells, float weightMult)
{
	if (!g_scratchA)
		return -1;
	int n = g_gs.x * g_gs.y;
	int *slot = g_scratchA, *dist = g_scratchB, *queue = g_scratchC, nbQueued = 0;
	float *load = g_scratchF;
	if (nbCells > n)
		nbCells = n;
	memset(slot, 0, n * sizeof(int));
	for (int k = 0; k < n; k++)
		grid[k].m_forceX = grid[k].m_forceY = 0;
	for (int i = 0; i < nbCells; i++)
	{
		int p = cellsWithForces[i];
		dist[i] = -1;
		if (p < 0 || p >= n || slot[p] != 0)
			continue;
		slot[p] = i + 1;
		load[i] = items[grid[p].m_contentId].m_weight * weightMult;
	}
	for (int i = 0; i < nbCells; i++)
	{
		int p = cellsWithForces[i];
		for (int d = 0; d < 4 && p >= 0 && p < n && slot[p] == i + 1; d++)
		{
			int q = Neighbour(p, d);
			if (q >= 0 && slot[q] == 0 && items[grid[q].m_contentId].m_isReceivingForces)
			{
				dist[i] = 0;
				queue[nbQueued++] = i;
				break;
			}
		}
	}
	for (int h = 0; h < nbQueued; h++)
	{
		int i = queue[h], p = cellsWithForces[i];
		for (int d = 0; d < 4; d++)
		{
			int q = Neighbour(p, d);
			if (q >= 0 && slot[q] != 0 && dist[slot[q] - 1] < 0)
			{
				dist[slot[q] - 1] = dist[i] + 1;
				queue[nbQueued++] = slot[q] - 1;
			}
		}
	}
	for (int h = nbQueued - 1; h >= 0; h--)
	{
		int i = queue[h], p = cellsWithForces[i], to[4], nbTo = 0;
		for (int d = 0; d < 4; d++)
		{
			int q = Neighbour(p, d);
			if (q < 0)
				continue;
			if (dist[i] == 0 ? slot[q] == 0 && items[grid[q].m_contentId].m_isReceivingForces : slot[q] != 0 && dist[slot[q] - 1] == dist[i] - 1)
			{
				to[nbTo++] = d;
				if (d == 0 || dist[i] == 0)
					break;
			}
		}
		for (int t = 0; t < nbTo; t++)
		{
			AddForce(grid, p, to[t], load[i] / nbTo);
			if (dist[i] > 0)
				load[slot[Neighbour(p, to[t])] - 1] += load[i] / nbTo;
		}
	}
	return 0;
}
