/*
 * Every unit descriptor of the game. SUnits.OnInit registers each CUnit.CDesc field in declaration
 * order: its name becomes the code name (the localized name is "U_" + code name) and its rank the
 * id sent over the network. Each monster has its own sheet under units/.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUnits
{
	public static List<CUnit.CDesc> UDescs;

	/// <summary>
	/// A monster sheet of 128 pixel tiles: stand, run, jump, fight, hurt and dead in a row, then the
	/// wall animations of the crawlers.
	/// </summary>
	static CTilesList Anims(string name, int nbRun = 4, int nbWall = 0, int tileSize = 128)
	{
		return new CTilesList(0, 0, 2048, tileSize, "units/" + name, 1, nbRun, 1, 2, 1, 1, nbWall, nbWall, nbWall, nbWall);
	}
	static Rect Zone(float x, float y, float width, float height)
	{
		return new Rect(x - width / 2, y - height / 2, width, height);
	}

	public static CUnitPlayer.CDesc player = new CUnitPlayer.CDesc(7f, new Vector2(0.7f, 0.95f), 100, new CTile(0, 0), new CTile(1, 0), new CTile(2, 0, 6), new CTile(0, 5, 2));
	public static CUnitPlayerLocal.CDesc playerLocal = new CUnitPlayerLocal.CDesc(7f, new Vector2(0.7f, 0.95f), 100, player.m_anims.m_stand, player.m_anims.m_fight, player.m_anims.m_run, player.m_anims.m_jump);
	public static CUnit.CDesc defense = new CUnit.CDesc(-1, 0f, new Vector2(0.8f, 0.8f), 200, 0);
	public static CUnitDrone.CDesc drone = new CUnitDrone.CDesc(GItems.drone, 8f, new Vector2(0.6f, 0.6f), 50, 0, null);
	public static CUnitDrone.CDesc droneCombat = new CUnitDrone.CDesc(GItems.droneCombat, 9f, new Vector2(0.6f, 0.6f), 80, 2, new CAttackDesc(8, 4, 2, 1f, 0, 0.5f, GBullets.laser, "laser"));
	public static CUnitDrone.CDesc droneWar = new CUnitDrone.CDesc(GItems.droneWar, 10f, new Vector2(0.7f, 0.7f), 150, 5, new CAttackDesc(10, 8, 4, 1.5f, 0, 1f, GBullets.laser, "laser"));

	public static CUnitGround.CDesc hound = new CUnitGround.CDesc(1, 5f, new Vector2(0.9f, 0.7f), 40, 0, new CAttackDesc(1.2f, 6, 1, 1f, 6, 5), Anims("hound"), CStack.CreateList(GItems.coal, 1, 0.5f));
	public static CUnitGround.CDesc houndBlack = new CUnitGround.CDesc(2, 6f, new Vector2(0.9f, 0.7f), 120, 3, new CAttackDesc(1.2f, 15, 1, 1f, 6, 6), Anims("houndBlack"), CStack.CreateList(GItems.coal, 2, 0.5f, GItems.iron, 1, 0.3f));
	public static CUnitBird.CDesc firefly = new CUnitBird.CDesc(1, 4f, new Vector2(0.6f, 0.6f), 25, 0, new CAttackDesc(7, 5, 1, 2f, 0, 2, GBullets.fireball, "fireball"), Anims("firefly"), CStack.CreateList(GItems.sulfur, 1, 0.5f));
	public static CUnitBird.CDesc fireflyRed = new CUnitBird.CDesc(2, 5f, new Vector2(0.6f, 0.6f), 80, 2, new CAttackDesc(8, 12, 2, 2f, 0, 2, GBullets.fireball, "fireball"), Anims("fireflyRed"), CStack.CreateList(GItems.sulfur, 2, 0.5f));
	public static CUnitBird.CDesc fireflyBlack = new CUnitBird.CDesc(3, 6f, new Vector2(0.6f, 0.6f), 200, 5, new CAttackDesc(9, 20, 3, 2f, 0, 3, GBullets.plasma, "fireball"), Anims("fireflyBlack"), CStack.CreateList(GItems.sulfur, 2, 0.5f, GItems.crystalLight, 1, 0.2f));
	public static CUnitBird.CDesc fireflyExplosive = new CUnitBird.CDesc(2, 5f, new Vector2(0.6f, 0.6f), 60, 0, new CAttackDesc(1.5f, 40, 1, 1f, 0, 10), Anims("fireflyExplosive"), CStack.CreateList(GItems.sulfur, 3, 0.5f));
	public static CUnitBird.CDesc bat = new CUnitBird.CDesc(1, 6f, new Vector2(0.7f, 0.5f), 30, 0, new CAttackDesc(1.2f, 5, 1, 1f, 4, 3), Anims("bat"), CStack.CreateList(GItems.coal, 1, 0.3f));
	public static CUnitBird.CDesc batBlack = new CUnitBird.CDesc(2, 7f, new Vector2(0.7f, 0.5f), 100, 3, new CAttackDesc(1.2f, 14, 2, 1f, 4, 4), Anims("batBlack"), CStack.CreateList(GItems.coal, 2, 0.3f));
	public static CUnitWall.CDesc dweller = new CUnitWall.CDesc(1, 2.5f, new Vector2(0.8f, 0.8f), 50, 1, new CAttackDesc(1.2f, 8, 1, 1.2f, 2, 4), Anims("dweller", 4, 2), CStack.CreateList(GItems.iron, 1, 0.4f));
	public static CUnitWall.CDesc dwellerBlack = new CUnitWall.CDesc(2, 3f, new Vector2(0.8f, 0.8f), 150, 4, new CAttackDesc(1.2f, 18, 1, 1.2f, 2, 5), Anims("dwellerBlack", 4, 2), CStack.CreateList(GItems.iron, 2, 0.4f, GItems.gold, 1, 0.2f));
	public static CUnitFish.CDesc fish = new CUnitFish.CDesc(1, 4f, new Vector2(0.8f, 0.5f), 30, 0, new CAttackDesc(1.2f, 5, 1, 1f, 3, 3), Anims("fish"), CStack.CreateList(GItems.deadPlant, 1, 0.5f));
	public static CUnitFish.CDesc fishBlack = new CUnitFish.CDesc(2, 5f, new Vector2(0.8f, 0.5f), 100, 3, new CAttackDesc(1.2f, 14, 1, 1f, 3, 4), Anims("fishBlack"), CStack.CreateList(GItems.deadPlant, 2, 0.5f));
	public static CUnitFish.CDesc shark = new CUnitFish.CDesc(3, 7f, new Vector2(1.8f, 0.8f), 300, 6, new CAttackDesc(1.8f, 30, 1, 1.2f, 5, 8), Anims("shark", 4, 0, 256), CStack.CreateList(GItems.deadPlant, 3, 0.5f, GItems.sapphire, 1, 0.2f));
	public static CUnitGround.CDesc antClose = new CUnitGround.CDesc(3, 5f, new Vector2(0.9f, 0.6f), 200, 6, new CAttackDesc(1.2f, 25, 1, 1f, 6, 6), Anims("antClose"), CStack.CreateList(GItems.crystal, 1, 0.4f));
	public static CUnitGround.CDesc antDist = new CUnitGround.CDesc(3, 4f, new Vector2(0.9f, 0.6f), 160, 5, new CAttackDesc(9, 15, 3, 2.5f, 0, 2, GBullets.bullet, "gunRifle"), Anims("antDist"), CStack.CreateList(GItems.crystal, 1, 0.4f));
	public static CUnitGround.CDesc particleGround = new CUnitGround.CDesc(4, 5f, new Vector2(0.9f, 0.8f), 300, 8, new CAttackDesc(9, 20, 3, 2f, 0, 2, GBullets.particles, "particles"), Anims("particleGround"), CStack.CreateList(GItems.uranium, 1, 0.3f));
	public static CUnitBird.CDesc particleBird = new CUnitBird.CDesc(4, 6f, new Vector2(0.7f, 0.6f), 250, 6, new CAttackDesc(9, 18, 2, 2f, 0, 2, GBullets.particles, "particles"), Anims("particleBird"), CStack.CreateList(GItems.thorium, 1, 0.3f));
	public static CUnitBird.CDesc particleBird2 = new CUnitBird.CDesc(5, 7f, new Vector2(0.7f, 0.6f), 400, 10, new CAttackDesc(10, 25, 3, 2f, 0, 3, GBullets.particles, "particles"), Anims("particleBird2"), CStack.CreateList(GItems.thorium, 2, 0.3f));
	public static CUnitGround.CDesc lavaAnt = new CUnitGround.CDesc(4, 5f, new Vector2(0.9f, 0.6f), 350, 8, new CAttackDesc(1.2f, 35, 1, 1f, 6, 6), Anims("lavaAnt"), CStack.CreateList(GItems.sulfur, 2, 0.5f, GItems.titanium, 1, 0.2f));
	public static CUnitBird.CDesc lavaBat = new CUnitBird.CDesc(4, 7f, new Vector2(0.7f, 0.5f), 300, 8, new CAttackDesc(8, 25, 2, 2f, 0, 3, GBullets.fireball, "fireball"), Anims("lavaBat"), CStack.CreateList(GItems.sulfur, 2, 0.5f));
	public static CUnitGround.CDesc balrogMini = new CUnitGround.CDesc(5, 5f, new Vector2(1.2f, 1.4f), 600, 12, new CAttackDesc(8, 35, 3, 2.5f, 0, 4, GBullets.fireball, "fireball"), Anims("balrogMini", 4, 0, 256), CStack.CreateList(GItems.titanium, 2, 0.4f));

	public static CUnitBossBird.CDesc bossFirefly = new CUnitBossBird.CDesc(3, 6f, new Vector2(2f, 2f), 3000, 5, new CAttackDesc(30, 15, 20, 10f, 0, 3, GBullets.fireball, "fireball"), Anims("bossFirefly", 4, 0, 256), CStack.CreateList(GItems.lightonium, 10, 1f), Zone(512, 960, 30, 16), Zone(512, 960, 80, 40), Zone(512, 960, 120, 60));
	public static CUnitBoss.CDesc bossDweller = new CUnitBoss.CDesc(3, 3f, new Vector2(2f, 1.8f), 4000, 8, new CAttackDesc(2.5f, 40, 1, 1.5f, 6, 10), Anims("bossDweller", 4, 0, 256), CStack.CreateList(GItems.gold, 20, 1f), Zone(500, 640, 20, 12), Zone(500, 640, 60, 30), Zone(500, 640, 100, 50));
	public static CUnitBoss.CDesc bossBalrog = new CUnitBoss.CDesc(5, 4f, new Vector2(2.5f, 3f), 10000, 15, new CAttackDesc(15, 50, 5, 3f, 0, 6, GBullets.fireball, "fireball"), Anims("bossBalrog", 4, 0, 256), CStack.CreateList(GItems.titanium, 20, 1f), Zone(850, 100, 20, 12), Zone(850, 100, 60, 30), Zone(850, 100, 100, 50));
	public static CUnitBoss.CDesc bossBalrog2 = new CUnitBoss.CDesc(6, 4f, new Vector2(2.5f, 3f), 15000, 20, new CAttackDesc(15, 70, 5, 3f, 0, 6, GBullets.plasma, "fireball"), Anims("bossBalrog2", 4, 0, 256), CStack.CreateList(GItems.thorium, 20, 1f), Zone(880, 60, 20, 12), Zone(880, 60, 60, 30), Zone(880, 60, 100, 50));
	public static CUnitBoss.CDesc bossMadCrab = new CUnitBoss.CDesc(4, 4f, new Vector2(2.5f, 1.5f), 6000, 10, new CAttackDesc(2.5f, 45, 1, 1.5f, 6, 10), Anims("bossMadCrab", 4, 0, 256), CStack.CreateList(GItems.sapphire, 10, 1f), Zone(300, 370, 20, 12), Zone(300, 370, 60, 30), Zone(300, 370, 100, 50));
}
