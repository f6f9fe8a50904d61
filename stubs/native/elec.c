/* Stand-in for the game's native world library: the electricity pass. */
#include "native.h"

#define EPS (1 << 30)   /* marks a network that carries a logic level (255, "ε") */

static int *s_parent;

static int Find(int k)
{
	while (s_parent[k] != k)
		k = s_parent[k] = s_parent[s_parent[k]];
	return k;
}

static void Join(int a, int b)
{
	s_parent[Find(a)] = Find(b);
}

/* The corner nodes of cell (i, j) selected by outlet bits 1, 2, 4, 8: (i, j-1), (i, j), (i-1, j),
 * (i-1, j-1). Node (i, j) is the top-right corner of cell (i, j). */
static int Outlets(int i, int j, int flags, int *nodes)
{
	int nb = 0;
	if (flags & 1) nodes[nb++] = IDX(i, j - 1);
	if (flags & 2) nodes[nb++] = IDX(i, j);
	if (flags & 4) nodes[nb++] = IDX(i - 1, j);
	if (flags & 8) nodes[nb++] = IDX(i - 1, j - 1);
	return nb;
}

static int IsWiredNode(const CCell *grid, int i, int j)
{
	return (grid[IDX(i, j)].m_flags & (FLAG_WIRE_RIGHT | FLAG_WIRE_TOP)) || (grid[IDX(i, j + 1)].m_flags & FLAG_WIRE_RIGHT)
		|| (grid[IDX(i + 1, j)].m_flags & FLAG_WIRE_TOP);
}

/* Adds v (255 = a logic level) to acc at the network of each of the nodes, once a network. */
static void AddToNetworks(int *acc, const int *nodes, int nb, int v)
{
	for (int k = 0; k < nb; k++)
	{
		int r = Find(nodes[k]), seen = 0;
		for (int m = 0; m < k; m++)
			seen |= Find(nodes[m]) == r;
		if (!seen)
			acc[r] = v == 255 ? acc[r] | EPS : acc[r] + v;
	}
}

static unsigned char NodeValue(int v)
{
	int real = v & (EPS - 1);
	return (unsigned char)(real ? (real < 254 ? real : 254) : (v & EPS) ? 255 : 0);
}

/* Joins the corner nodes into networks: a wire on the right edge of cell (i, j) joins nodes
 * (i, j-1) and (i, j), one on its top edge (i-1, j) and (i, j); a cross joins both diagonals of
 * its cell apart; a switch or push switch with custom data bit 0 set joins its outlets, and a
 * relay whose node (i-1, j-1) had production on the last pass its other outlets. Producers
 * (electric value > 0) add what the callback reports (255 = a logic level) to the networks of
 * their outlets, and are powered when it is not 0. Then consumers (electric value < 0), in grid
 * order, take their need (255 = a logic level) from the first network of their outlets that
 * still has it, and are powered; their need counts in the consumption of that network, or of all
 * their outlets' networks if none has it. Every node gets its network's production and
 * consumption (at most 254, 255 for a logic level only). A door with a wire at a corner is
 * opened while one of its corners' networks has production. A push switch is released after the
 * pass. */
int DllProcessElectricity(CCell *grid, CItem_PluginData *items, double simuTime, double simuDeltaTime)
{
	(void)simuTime;
	(void)simuDeltaTime;
	if (!g_scratchA)
		return -1;
	int n = g_gs.x * g_gs.y, nodes[4], nbListed = 0;
	int *prod = g_scratchB, *cons = g_scratchC, *listed = g_scratchD;
	float *used = g_scratchF;
	s_parent = g_scratchA;
	for (int k = 0; k < n; k++)
	{
		s_parent[k] = k;
		prod[k] = cons[k] = 0;
		used[k] = 0;
		if (grid[k].m_flags & FLAG_POWERED)
			grid[k].m_flags &= ~FLAG_POWERED;
	}
	for (int i = 1; i < g_gs.x - 1; i++)
		for (int j = 1; j < g_gs.y - 1; j++)
		{
			CCell *c = &grid[IDX(i, j)];
			const CItem_PluginData *it = &items[c->m_contentId];
			if (it->m_electricValue != 0 || it->m_isBlockDoor || it->m_elecSwitchType == 4)
				listed[nbListed++] = IDX(i, j);
			if (c->m_flags & FLAG_WIRE_RIGHT)
				Join(IDX(i, j - 1), IDX(i, j));
			if (c->m_flags & FLAG_WIRE_TOP)
				Join(IDX(i - 1, j), IDX(i, j));
			if (it->m_elecSwitchType == 1)
			{
				Join(IDX(i - 1, j - 1), IDX(i, j));
				Join(IDX(i - 1, j), IDX(i, j - 1));
			}
			else if (it->m_elecSwitchType == 2 ? grid[IDX(i - 1, j - 1)].m_elecProd > 0 : it->m_elecSwitchType != 0 && (c->m_flags & FLAG_CUSTOMDATA0))
			{
				int nb = Outlets(i, j, it->m_electricOutletFlags & (it->m_elecSwitchType == 2 ? 7 : 15), nodes);
				for (int k = 1; k < nb; k++)
					Join(nodes[0], nodes[k]);
			}
		}
	/* The cells listed above (electric items, doors, push switches), in grid order. */
	for (int l = 0; l < nbListed; l++)
	{
		int i = listed[l] / g_gs.y, j = listed[l] % g_gs.y;
		CCell *c = &grid[listed[l]];
		const CItem_PluginData *it = &items[c->m_contentId];
		int v = it->m_electricValue <= 0 ? 0 : g_getElecProd ? g_getElecProd(i, j) : it->m_electricValue;
		if (v <= 0)
			continue;
		c->m_flags |= FLAG_POWERED;
		AddToNetworks(prod, nodes, Outlets(i, j, it->m_electricOutletFlags, nodes), v);
	}
	for (int l = 0; l < nbListed; l++)
	{
		int i = listed[l] / g_gs.y, j = listed[l] % g_gs.y;
		CCell *c = &grid[listed[l]];
		int need = -items[c->m_contentId].m_electricValue, nb = Outlets(i, j, items[c->m_contentId].m_electricOutletFlags, nodes);
		if (need <= 0)
			continue;
		int k = 0;
		for (; k < nb; k++)
		{
			int r = Find(nodes[k]);
			if (need == 255 ? prod[r] != 0 : (prod[r] & (EPS - 1)) - used[r] >= need)
			{
				if (need != 255)
					used[r] += need;
				c->m_flags |= FLAG_POWERED;
				break;
			}
		}
		AddToNetworks(cons, k < nb ? &nodes[k] : nodes, k < nb ? 1 : nb, need);
	}
	for (int k = 0; k < n; k++)
	{
		int r = Find(k);
		unsigned char p = NodeValue(prod[r]), c = NodeValue(cons[r]);
		if (grid[k].m_elecProd != p || grid[k].m_elecCons != c)
		{
			grid[k].m_elecProd = p;
			grid[k].m_elecCons = c;
		}
	}
	for (int l = 0; l < nbListed; l++)
	{
		int i = listed[l] / g_gs.y, j = listed[l] % g_gs.y;
		CCell *c = &grid[listed[l]];
		const CItem_PluginData *it = &items[c->m_contentId];
		if (it->m_elecSwitchType == 4)
			c->m_flags &= ~FLAG_CUSTOMDATA0;
		if (it->m_isBlockDoor && (IsWiredNode(grid, i, j) || IsWiredNode(grid, i - 1, j) || IsWiredNode(grid, i, j - 1) || IsWiredNode(grid, i - 1, j - 1)))
		{
			int open = c[0].m_elecProd || c[-1].m_elecProd || c[-g_gs.y].m_elecProd || c[-g_gs.y - 1].m_elecProd;
			c->m_flags = open ? c->m_flags | FLAG_CUSTOMDATA0 : c->m_flags & ~FLAG_CUSTOMDATA0;
		}
	}
	return 0;
}
