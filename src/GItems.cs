using System.Collections.Generic;

/// <summary>
/// Every item of the game. SItems registers each field (its name is the code name, its rank the
/// id). Fields initialize in textual order, so an item that refers to another one comes after it.
/// </summary>
public class GItems
{
	public static List<CItem> Items;

	// minerals
	public static CItem_MineralDirt dirt = new CItem_MineralDirt(null, new CTile(0, 0), 40, 0x8B5A2B, GSurfaces.dirt, new CLifeConditions(0, 1024, 1, 255, 0, 0.5f));
	public static CItem_MineralDirt dirtRed = new CItem_MineralDirt(null, new CTile(1, 0), 60, 0xA0462D, GSurfaces.dirtRed, new CLifeConditions(0, 1024, 1, 255, 0, 0.5f));
	public static CItem_MineralDirt silt = new CItem_MineralDirt(null, new CTile(2, 0), 40, 0x9C8B6B, GSurfaces.silt, new CLifeConditions(0, 1024, 0, 255, 0.5f, 10));
	public static CItem_Mineral dirtBlack = new CItem_Mineral(null, new CTile(3, 0), 300, 0x2E2A28, GSurfaces.dirtBlack);
	public static CItem_Mineral dirtSky = new CItem_Mineral(null, new CTile(4, 0), 100, 0xB8C4D8, GSurfaces.dirtSky);
	public static CItem_Mineral rock = new CItem_Mineral(null, new CTile(5, 0), 150, 0x7A7A7A, GSurfaces.rock);
	public static CItem_Mineral rockFlying = new CItem_Mineral(null, new CTile(6, 0), 150, 0x8A8FA0, GSurfaces.rockFlying);
	public static CItem_Mineral rockGaz = new CItem_Mineral(null, new CTile(7, 0), 500, 0x6B7A5A, GSurfaces.rock);
	public static CItem_Mineral granit = new CItem_Mineral(null, new CTile(0, 1), 400, 0x4A4A55, GSurfaces.granit);
	public static CItem_Mineral crystal = new CItem_Mineral(null, new CTile(1, 1), 500, 0x8FD0E8, GSurfaces.crystal) { m_isCrystalGrowingOnWater = true };
	public static CItem_Mineral crystalLight = new CItem_Mineral(null, new CTile(2, 1), 500, 0xC0E8FF, GSurfaces.crystal) { m_isCrystalGrowingOnWater = true, m_light = new Color24(150, 170, 255) };
	public static CItem_Mineral crystalBlack = new CItem_Mineral(null, new CTile(3, 1), 800, 0x302840, GSurfaces.crystal) { m_isCrystalGrowingOnWater = true };
	public static CItem_Mineral iron = new CItem_Mineral(new CTile(0, 2), null, 150, 0xB07050, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral coal = new CItem_Mineral(new CTile(1, 2), null, 150, 0x202020, null);
	public static CItem_Mineral copper = new CItem_Mineral(new CTile(2, 2), null, 150, 0xC87533, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral gold = new CItem_Mineral(new CTile(3, 2), null, 300, 0xFFD700, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral aluminium = new CItem_Mineral(new CTile(4, 2), null, 400, 0xD0D5DA, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral titanium = new CItem_Mineral(new CTile(5, 2), null, 600, 0x8899AA, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral uranium = new CItem_Mineral(new CTile(6, 2), null, 600, 0x50E040, null) { m_canBeMetalDetected = true, m_light = new Color24(60, 120, 40) };
	public static CItem_Mineral thorium = new CItem_Mineral(new CTile(7, 2), null, 700, 0x40A0A0, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral sulfur = new CItem_Mineral(new CTile(0, 3), null, 150, 0xE8E040, null);
	public static CItem_Mineral sapphire = new CItem_Mineral(new CTile(1, 3), null, 700, 0x2040E0, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral diamonds = new CItem_Mineral(new CTile(2, 3), null, 800, 0xE0FFFF, null) { m_canBeMetalDetected = true };
	public static CItem_Mineral lightonium = new CItem_Mineral(new CTile(3, 3), null, 800, 0xE0FFB0, null) { m_canBeMetalDetected = true, m_light = new Color24(220, 255, 200) };
	/// <summary>
	/// Basalt: what lava turns into against water, too hard for the MK5 miniaturizor.
	/// </summary>
	public static CItem_Mineral lava = new CItem_Mineral(null, new CTile(4, 3), 2000, 0x3A2A2A, GSurfaces.lava);
	public static CItem_Mineral lavaOld = new CItem_Mineral(null, new CTile(5, 3), 3000, 0x4A3030, GSurfaces.lavaOld);
	public static CItem_Mineral organicRock = new CItem_Mineral(null, new CTile(6, 3), 300, 0x803040, GSurfaces.organic);
	public static CItem_Mineral organicRockDefense = new CItem_Mineral(null, new CTile(7, 3), 1500, 0x602030, GSurfaces.organic);
	public static CItem_Mineral organicRockDefenseLead = new CItem_Mineral(null, new CTile(0, 4), 1500, 0x602030, GSurfaces.organic);
	public static CItem_Mineral organicRockHeart = new CItem_Mineral(new CTile(1, 4), null, 3000, 0xFF2040, null) { m_light = new Color24(200, 30, 50), m_isDisplayInSameDirection = true };

	// materials
	public static CItem_Material deadPlant = new CItem_Material(new CTile(0, 0), null, 0, 0x6B5A3A);
	public static CItem_Material wood = new CItem_Material(new CTile(1, 0), null, 0, 0xA0703A);
	public static CItem_Material metalScrap = new CItem_Material(new CTile(2, 0), null, 0, 0x909090);

	// plants
	public static CItem_Plant bush = new CItem_Plant(new CLifeConditions(0, 1024, 1, 255, 0, 0.2f, 0, 1, false, true, false, dirt, dirtRed), new CTile(0, 1), null, 30, 0x40A030, new CTile(0, 2));
	public static CItem_Plant bushGranit = new CItem_Plant(new CLifeConditions(0, 1024, 0, 255, 0, 0.2f, 0, 1, true, true, false, granit), new CTile(1, 1), null, 30, 0x507050, new CTile(1, 2));
	public static CItem_Plant fernRed = new CItem_Plant(new CLifeConditions(0, 1024, 0, 255, 0, 0.2f, 0, 1, true, true, false, dirtRed), new CTile(2, 1), null, 30, 0xC03030, new CTile(2, 2));
	public static CItem_Plant flowerBlue = new CItem_Plant(new CLifeConditions(0, 1024, 1, 255, 0, 0.2f, 0, 1, false, true, false, dirt), new CTile(3, 1), null, 20, 0x3050E0, new CTile(3, 2));
	public static CItem_Plant flowerWhite = new CItem_Plant(new CLifeConditions(0, 1024, 1, 255, 0, 0.2f, 0, 1, false, true, false, dirt), new CTile(4, 1), null, 20, 0xF0F0F0, new CTile(4, 2));
	public static CItem_Tree tree = new CItem_Tree(new CLifeConditions(0, 1024, 1, 255, 0, 0.2f, 0, 1, false, true, false, dirt), new CTile(5, 1), null, 150, 0x408030, wood, 4, 0, new CTile(0, 0), new CTile(1, 0), new CTile(2, 0), new CTile(3, 0));
	public static CItem_Tree treeGranit = new CItem_Tree(new CLifeConditions(0, 1024, 0, 255, 0, 0.2f, 0, 1, true, true, false, granit), new CTile(6, 1), null, 200, 0x506040, wood, 3, 0, new CTile(0, 1), new CTile(1, 1), null, new CTile(3, 1));
	public static CItem_Tree treePine = new CItem_Tree(new CLifeConditions(0, 1024, 1, 255, 0, 0.2f, 0, 1, true, true, false, dirt, dirtBlack), new CTile(7, 1), null, 150, 0x306030, wood, 5, 0, new CTile(0, 2), new CTile(1, 2), new CTile(2, 2), new CTile(3, 2));

	// walls
	public static CItem_Wall wallWood = new CItem_Wall(new CTile(0, 0), null, 100, 0xA0703A, 100, 3000);
	public static CItem_Wall wallConcrete = new CItem_Wall(new CTile(1, 0), null, 300, 0xB0B0B0, 300, 20000);
	public static CItem_Wall wallReinforced = new CItem_Wall(new CTile(2, 0), null, 600, 0x707888, 200, 60000);
	public static CItem_Wall wallUltimate = new CItem_Wall(new CTile(3, 0), null, 5000, 0x40E0FF, 100, 1000000);
	public static CItem_Wall platform = new CItem_Wall(new CTile(4, 0), null, 100, 0xA0703A, 50, 3000, CItem_Wall.Type.Platform);
	public static CItem_Wall door = new CItem_Wall(new CTile(5, 0), null, 200, 0xA0703A, 100, 3000) { m_isDoor = true, m_isActivable = true, m_tileDoorClosed = new CTile(6, 0) };
	public static CItem_Wall backwall = new CItem_Wall(new CTile(7, 0), null, 100, 0x705030, 0, 0, CItem_Wall.Type.Backwall);

	// machines
	public static CItem_MachineWire electricWire = new CItem_MachineWire(new CTile(0, 0, 1, 128, 128), null);
	public static CItem_Machine light = new CItem_Machine(new CTile(2, 0), null, 30, 0xFFF0C0, CItemCell.Anchor.Bottom_Small) { m_electricValue = -1, m_electricityOutletFlags = 15, m_light = new Color24(255, 240, 200) };
	public static CItem_Machine lightSticky = new CItem_Machine(new CTile(4, 0), null, 30, 0xFFF0C0, CItemCell.Anchor.Everywhere_Small) { m_electricValue = -1, m_electricityOutletFlags = 15, m_light = new Color24(255, 240, 200) };
	public static CItem_Machine lightSun = new CItem_Machine(new CTile(6, 0), null, 50, 0xFFFFE0, CItemCell.Anchor.Bottom_Small) { m_electricValue = -3, m_electricityOutletFlags = 15, m_light = new Color24(255, 255, 230) };
	public static CItem_Machine elecAND = new CItem_Machine(new CTile(0, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecOR = new CItem_Machine(new CTile(1, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecXOR = new CItem_Machine(new CTile(2, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecNOT = new CItem_Machine(new CTile(3, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecClock = new CItem_Machine(new CTile(4, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecToggle = new CItem_Machine(new CTile(5, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecDelay = new CItem_Machine(new CTile(6, 1), null, 50, 0x40C040) { m_electricValue = 255, m_electricityOutletFlags = 3 };
	public static CItem_Machine elecSwitch = new CItem_Machine(new CTile(0, 2), null, 50, 0xC0C040) { m_electricityOutletFlags = 15, m_isActivable = true };
	public static CItem_Machine elecSwitchPush = new CItem_Machine(new CTile(2, 2), null, 50, 0xC0C040) { m_electricityOutletFlags = 15, m_isActivable = true };
	public static CItem_Machine elecSwitchRelay = new CItem_Machine(new CTile(4, 2), null, 50, 0xC0C040) { m_electricityOutletFlags = 15 };
	public static CItem_Machine elecCross = new CItem_Machine(new CTile(5, 2), null, 50, 0xC0C040);
	public static CItem_Machine elecWaterSensor = new CItem_Machine(new CTile(6, 2), null, 50, 0x4080FF) { m_electricValue = 255, m_electricityOutletFlags = 15 };
	public static CItem_Machine elecProximitySensor = new CItem_Machine(new CTile(0, 3), null, 50, 0xFF8040) { m_electricValue = 255, m_electricityOutletFlags = 15, m_isActivable = true, m_customValue = -1 };
	public static CItem_Machine elecDistanceSensor = new CItem_Machine(new CTile(1, 3), null, 50, 0xFF8040) { m_electricValue = 255, m_electricityOutletFlags = 15, m_isActivable = true, m_customValue = 5 };
	public static CItem_Machine elecAlarm = new CItem_Machine(new CTile(2, 3), null, 50, 0xFF4040, CItemCell.Anchor.Everywhere_Small) { m_electricValue = -1, m_electricityOutletFlags = 15 };
	public static CItem_Machine generatorSun = new CItem_Machine(new CTile(4, 3), null, 100, 0xFFE040, CItemCell.Anchor.Bottom_Small) { m_electricValue = 3, m_electricityOutletFlags = 15 };
	public static CItem_Machine generatorWater = new CItem_Machine(new CTile(5, 3), null, 100, 0x4080FF, CItemCell.Anchor.Bottom_Small) { m_electricValue = -2, m_electricityOutletFlags = 15 };
	public static CItem_Machine waterPump = new CItem_Machine(new CTile(7, 3), null, 100, 0x4080FF, CItemCell.Anchor.Bottom_Small) { m_electricValue = -2, m_electricityOutletFlags = 15 };
	public static CItem_MachineTeleport teleport = new CItem_MachineTeleport(new CTile(0, 4), null, 200, 0xB040FF, CItemCell.Anchor.Bottom_Small) { m_electricValue = -3, m_electricityOutletFlags = 15, m_isActivable = true };
	public static CItem_Machine rocketTop = new CItem_Machine(new CTile(2, 4), null, 500, 0xE0E0E0, CItemCell.Anchor.Bottom_Small) { m_isActivable = true };
	public static CItem_Machine rocketTank = new CItem_Machine(new CTile(3, 4), null, 500, 0xE0E0E0, CItemCell.Anchor.Bottom_Small);
	public static CItem_Machine rocketEngine = new CItem_Machine(new CTile(4, 4), null, 500, 0xE0E0E0, CItemCell.Anchor.Bottom_Small);
	public static CItem_MachineAutoBuilder autoBuilderMK1 = new CItem_MachineAutoBuilder(new CTile(0, 5), null);
	public static CItem_MachineAutoBuilder autoBuilderUltimate = new CItem_MachineAutoBuilder(new CTile(1, 5), null) { m_allFree = true };

	// defenses
	public static CItem_Defense turret360 = new CItem_Defense(new CTile(0, 0), null, 200, 0x909090, 12, 0, 360, new CAttackDesc(12, 10, 1, 0.3f, 0, 1, GBullets.bullet, "turret"), new CTile(1, 0)) { m_isReversable = true };

	// devices
	public static CItem_Device miniaturizorMK1 = new CItem_Device(new CTile(0, 0), new CTile(0, 0), "Miniaturizor", CItem_Device.Type.None, 150);
	public static CItem_Device miniaturizorMK5 = new CItem_Device(new CTile(1, 0), new CTile(1, 0), "Miniaturizor", CItem_Device.Type.None, 800);
	public static CItem_Device miniaturizorUltimate = new CItem_Device(new CTile(2, 0), new CTile(2, 0), "Miniaturizor", CItem_Device.Type.None, 5000);
	public static CItem_Device minimapper = new CItem_Device(null, new CTile(3, 0), "Minimapper");
	public static CItem_Device metalDetector = new CItem_Device(new CTile(4, 0), new CTile(4, 0), "MetalDetector", CItem_Device.Type.Activable, 40) { m_cooldown = 2 };
	public static CItem_Device waterDetector = new CItem_Device(null, new CTile(5, 0), "WaterDetector", CItem_Device.Type.Passive);
	public static CItem_Device effeilGlasses = new CItem_Device(null, new CTile(6, 0), "EffeilGlasses", CItem_Device.Type.Passive);
	public static CItem_Device defenseShield = new CItem_Device(null, new CTile(7, 0), "Shield", CItem_Device.Type.Passive, 0.3f);
	public static CItem_Device drone = new CItem_Device(null, new CTile(0, 1), "Drone", CItem_Device.Type.Activable, 0) { m_cooldown = 60 };
	public static CItem_Device droneCombat = new CItem_Device(null, new CTile(1, 1), "Drone", CItem_Device.Type.Activable, 1) { m_cooldown = 60 };
	public static CItem_Device droneWar = new CItem_Device(null, new CTile(2, 1), "Drone", CItem_Device.Type.Activable, 2) { m_cooldown = 60 };
	public static CItem_Device potionCritics = new CItem_Device(null, new CTile(3, 1), "PotionCritics", CItem_Device.Type.Consumable, 0.3f) { m_cooldown = 1, m_duration = 60 };
	public static CItem_Device potionHp = new CItem_Device(null, new CTile(4, 1), "PotionHP", CItem_Device.Type.Consumable, 0.5f) { m_cooldown = 1 };
	public static CItem_Device potionHpRegen = new CItem_Device(null, new CTile(5, 1), "PotionHPRegen", CItem_Device.Type.Consumable, 0.02f) { m_cooldown = 1, m_duration = 60 };
	public static CItem_Device potionInvisibility = new CItem_Device(null, new CTile(6, 1), "PotionInvisibility", CItem_Device.Type.Consumable) { m_cooldown = 1, m_duration = 60 };
	public static CItem_Device armorMk3 = new CItem_Device(null, new CTile(7, 1), "Armor", CItem_Device.Type.Passive, 3) { m_armorTileId = 0 };
	public static CItem_Device armorUltimate = new CItem_Device(null, new CTile(0, 2), "Armor", CItem_Device.Type.Passive, 10) { m_armorTileId = 1 };
	public static CItem_Device flashLight = new CItem_Device(null, new CTile(1, 2), "FlashLight", CItem_Device.Type.Passive, 1);
	public static CItem_Device flashLightMK2 = new CItem_Device(null, new CTile(2, 2), "FlashLight", CItem_Device.Type.Passive, 2);
	public static CItem_Device ultimateJetpack = new CItem_Device(null, new CTile(3, 2), "Jetpack", CItem_Device.Type.Passive, 1);
	public static CItem_Device ultimateRebreather = new CItem_Device(null, new CTile(4, 2), "Rebreather", CItem_Device.Type.Passive, 1);

	// weapons
	public static CItem_Weapon gunRifle = new CItem_Weapon(new CTile(0, 3), new CTile(0, 3), new CAttackDesc(15, 10, 1, 0.25f, 0, 2, GBullets.bullet, "gunRifle"));
	public static CItem_Weapon gunZF0 = new CItem_Weapon(new CTile(1, 3), new CTile(1, 3), new CAttackDesc(20, 8, 1, 0.2f, 0, 1, GBullets.zf0bullet, "gunZF0"));
	public static CItem_Weapon gunFlamethrower = new CItem_Weapon(new CTile(2, 3), new CTile(2, 3), new CAttackDesc(8, 2, 1, 0.05f, 0, 0, GBullets.flamethrower, "flamethrower")) { m_heatingPerUse = 0.02f };
	public static CItem_Weapon gunLaserGatling = new CItem_Weapon(new CTile(3, 3), new CTile(3, 3), new CAttackDesc(20, 6, 1, 0.07f, 0, 0.5f, GBullets.laser, "laser")) { m_heatingPerUse = 0.03f };
	public static CItem_Weapon gunParticlesShotgun = new CItem_Weapon(new CTile(4, 3), new CTile(4, 3), new CAttackDesc(10, 12, 6, 0.6f, 2, 4, GBullets.particles, "shotgun")) { m_heatingPerUse = 0.2f };
	public static CItem_Weapon gunParticlesSniper = new CItem_Weapon(new CTile(5, 3), new CTile(5, 3), new CAttackDesc(40, 80, 1, 1, 1, 6, GBullets.laser, "sniper")) { m_heatingPerUse = 0.3f };
	public static CItem_Weapon gunStorm = new CItem_Weapon(new CTile(6, 3), new CTile(6, 3), new CAttackDesc(30, 0, 0, 2)) { m_heatingPerUse = 0.5f };
	public static CItem_Weapon gunUltimateGrenadeLauncher = new CItem_Weapon(new CTile(7, 3), new CTile(7, 3), new CAttackDesc(25, 60, 1, 0.5f, 1, 5, GBullets.grenade, "grenade"));
	public static CItem_Weapon gunUltimateParticlesGatling = new CItem_Weapon(new CTile(0, 4), new CTile(0, 4), new CAttackDesc(25, 15, 2, 0.05f, 0, 1, GBullets.particles, "laser")) { m_heatingPerUse = 0.01f };
	public static CItem_Weapon ultimateWaterPistol = new CItem_Weapon(new CTile(1, 4), new CTile(1, 4), new CAttackDesc(10, 0, 0, 0.05f)) { m_heatingPerUse = 0 };
	public static CItem_Weapon ultimateLavaPistol = new CItem_Weapon(new CTile(2, 4), new CTile(2, 4), new CAttackDesc(10, 0, 0, 0.05f)) { m_heatingPerUse = 0 };
	public static CItem_Weapon ultimateSpongePistol = new CItem_Weapon(new CTile(3, 4), new CTile(3, 4), new CAttackDesc(10, 0, 0, 0.05f)) { m_heatingPerUse = 0 };
	public static CItem_Weapon ultimateTotoroGun = new CItem_Weapon(new CTile(4, 4), new CTile(4, 4), new CAttackDesc(10, 0, 0, 0.2f)) { m_heatingPerUse = 0 };
	public static CItem_Weapon ultimateMonstersGun = new CItem_Weapon(new CTile(5, 4), new CTile(5, 4), new CAttackDesc(0, 0));
	public static CItem_Weapon ultimateBrush = new CItem_Weapon(new CTile(6, 4), new CTile(6, 4), new CAttackDesc(0, 0));
}
