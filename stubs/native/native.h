/* Stand-in for the game's native world library: the types shared with C# and the common state. */
#ifndef NATIVE_H
#define NATIVE_H

/* Same layout as the C# structs (sequential, natural alignment). */
typedef struct { int x, y; } int2;
typedef struct { int x, y, width, height; } RectInt;
typedef struct { unsigned char r, g, b; } Color24;

typedef struct {
	unsigned short m_contentId, m_contentHP;
	float m_water;
	unsigned int m_flags;
	float m_forceX, m_forceY;
	Color24 m_light;
	unsigned char m_elecProd, m_elecCons;
} CCell;

typedef struct {
	float m_weight;
	int m_electricValue, m_electricOutletFlags, m_elecSwitchType, m_elecVariablePower, m_anchor;
	Color24 m_light;
	int m_isBlock, m_isBlockDoor, m_isReceivingForces, m_isMineral, m_isDirt, m_isPlant, m_isFireProof;
	int m_isWaterGenerator, m_isWaterPump, m_isLightGenerator, m_isBasalt, m_isLightonium;
	int m_isOrganicHeart, m_isSunLamp, m_isAutobuilder;
	float m_customValue;
} CItem_PluginData;

/* CCell.m_flags bits, as in CCell.cs. */
#define FLAG_CUSTOMDATA0 (1u << 0)
#define FLAG_WIRE_RIGHT (1u << 3)
#define FLAG_WIRE_TOP (1u << 4)
#define FLAG_BURNING (1u << 5)
#define FLAG_LAVA (1u << 6)
#define FLAG_MAPPED (1u << 7)
#define FLAG_POWERED (1u << 8)
#define FLAG_WATERFALL (1u << 10)
#define FLAG_GRASS (1u << 11)
#define BG_SHIFT 13

typedef void (*CallbackDebug)(const char *str);
typedef int (*CallbackGetElecProd)(int i, int j);

/* Set by DllSetCallbacks and DllResetSimu; the scratch buffers hold one entry per cell. */
extern CallbackDebug g_debug;
extern CallbackGetElecProd g_getElecProd;
extern int2 g_gs;
extern float *g_scratchF;
extern int *g_scratchA, *g_scratchB, *g_scratchC, *g_scratchD;

#define IDX(cx, cy) ((cx) * g_gs.y + (cy))

/* A door blocks while closed (custom data bit 0 clear); other content blocks if it is a block
 * (item 0, the empty cell, has all-zero data). */
static inline int IsBlocking(const CCell *c, const CItem_PluginData *items)
{
	const CItem_PluginData *it = &items[c->m_contentId];
	return it->m_isBlockDoor ? !(c->m_flags & FLAG_CUSTOMDATA0) : it->m_isBlock;
}

#endif
