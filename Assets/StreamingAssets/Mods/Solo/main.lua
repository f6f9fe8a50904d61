-- Solo: the root mod; it also holds the sounds, musics, backgrounds, environments and recipes every mod shares.
local function New(class, fields) local d = Create(class) for k, v in pairs(fields) do d[k] = v end return d end
local function R(...) local r = Create("CRecipe") r:InitLua(...) return r end
local function Group(name, recipes) local g = Create("CRecipesGroup") g:LuaInit(name, { "autoBuilderMK1", "autoBuilderUltimate" }, recipes) return g end

mod = New("CModeSolo", { m_name = "Solo", m_isMulti = false, m_noPeacefulMode = false, m_spriteClockYOffset = 0 })
params = Create("CParams")

jetpack = New("CSound", { m_soundFiles = { "jetpack" }, m_volumeMult = 0.6 })
rocketHit = New("CSound", { m_soundFiles = { "rocket_hit" } })
fireImpact = New("CSound", { m_soundFiles = { "fire_impact1", "fire_impact2" } })
ceilingTurret = New("CSound", { m_soundFiles = { "ceiling_turret" } })
potions = New("CSound", { m_soundFiles = { "potion" } })
teleport = New("CSound", { m_soundFiles = { "teleport" } })
bossBird = New("CSound", { m_soundFiles = { "boss_bird" } })
jump = New("CSound", { m_soundFiles = { "jump" }, m_volumeMult = 0.5 })
alarm = New("CSound", { m_soundFiles = { "alarm" } })
fireForest = New("CSound", { m_soundFiles = { "fire_forest" }, m_loopSpeed = 1 })
waterfall = New("CSound", { m_soundFiles = { "waterfall" }, m_loopSpeed = 1 })
rain = New("CSound", { m_soundFiles = { "rain" }, m_loopSpeed = 1 })
lava = New("CSound", { m_soundFiles = { "lava" }, m_loopSpeed = 1 })
miniaturizor = New("CSound", { m_soundFiles = { "miniaturizor" } })
gunRifle = New("CSound", { m_soundFiles = { "gun_rifle" } })
gunZF0 = New("CSound", { m_soundFiles = { "gun_zf0" } })
flamethrower = New("CSound", { m_soundFiles = { "flamethrower" } })
laser = New("CSound", { m_soundFiles = { "laser1", "laser2" } })
shotgun = New("CSound", { m_soundFiles = { "shotgun" } })
sniper = New("CSound", { m_soundFiles = { "sniper" } })
grenade = New("CSound", { m_soundFiles = { "grenade" } })
particles = New("CSound", { m_soundFiles = { "particles" } })
fireball = New("CSound", { m_soundFiles = { "fireball" } })
turret = New("CSound", { m_soundFiles = { "turret" } })

musicMenu = New("CMusic", { m_filename = "menu", m_bonusMalus_homeScreen = { 10, -10 } })
musicDayCalm = New("CMusic", { m_filename = "day_calm", m_scoreTension = 1, m_bonusMalus_homeScreen = { -10, 0 }, m_bonusMalus_fight = { -5, 0 } })
musicDayCaves = New("CMusic", { m_filename = "day_caves", m_scoreTension = 3, m_bonusMalus_homeScreen = { -10, 0 }, m_bonusMalus_fight = { -5, 0 } })
musicDayIsland = New("CMusic", { m_filename = "additions2_island", m_scoreTension = 4, m_bonusMalus_homeScreen = { -10, 0 }, m_bonusMalus_fight = { -5, 0 } })
musicNight = New("CMusic", { m_filename = "night_fight", m_bonus = 1, m_bonusMalus_homeScreen = { -10, 0 }, m_bonusMalus_fight = { 5, -5 }, m_bonusMalus_nightStart = { 2, 0 } })
musicBoss = New("CMusic", { m_filename = "boss_fight", m_bonusMalus_homeScreen = { -10, 0 }, m_bonusMalus_bossFight = { 10, -10 } })

bgSky = New("CBackground", { m_spriteName = "backgrounds/sky_day", m_type = 0, m_staticYMin = 550, m_staticYMax = 1024, m_isStaticMoving = true })
bgSkyNight = New("CBackground", { m_spriteName = "backgrounds/sky_night", m_type = 1, m_staticYMin = 550, m_staticYMax = 1024, m_isStaticMoving = true })
bgSkyRain = New("CBackground", { m_spriteName = "backgrounds/sky_rain", m_type = 2, m_staticYMin = 550, m_staticYMax = 1024 })
bgHills = New("CBackground", { m_spriteName = "backgrounds/hills", m_type = 3, m_parralaxCoords = { int2(-2, 5) } })
bgMountains = New("CBackground", { m_spriteName = "backgrounds/mountains", m_type = 4, m_parralaxCoords = { int2(-2, 6) } })
bgCaves = New("CBackground", { m_spriteName = "backgrounds/caves", m_type = 4, m_parralaxCoords = { int2(-2, 1), int2(-2, 2), int2(-2, 3), int2(-2, 4) } })

heatWave = New("CEnvironment", { m_isDayEnv = true, m_minDay = 2, m_duration = 240, m_rainType = 0, m_fastEvaporationEverywhere = true, plantsOnAirTakeFireChance = 0.0005 })
storm = New("CEnvironment", { m_duration = 180, m_rainQuantityModifier = 4 })
acidRain = New("CEnvironment", { m_minDay = 4, m_duration = 150, m_rainQuantityModifier = 2, m_acidWater = true })
mist = New("CEnvironment", { m_duration = 200, m_mist = true, m_monsterAggroDistMult = 0.5 })
earthquake = New("CEnvironment", { m_minDay = 3, m_duration = 60, m_shakeCam = true, m_buildingsGravityMult = 3 })
eruption = New("CEnvironment", { m_minDay = 6, m_duration = 120, m_preventSave = true, m_eruption = true, m_shakeCam = true })
eclipse = New("CEnvironment", { m_isDayEnv = true, m_minDay = 5, m_duration = 150, m_sunEclipse = true, m_nightSpawnMultiplier = 2 })
bloodMoon = New("CEnvironment", { m_isNightEnv = true, m_minDay = 3, m_duration = 240, m_nightSpawnMultiplier = 2, m_monsterSpeedMult = 1.3, m_monsterDropMult = 2 })
emp = New("CEnvironment", { m_minDay = 5, m_duration = 90, m_emp = true })
meteorShower = New("CEnvironment", { m_minDay = 7, m_duration = 120, m_preventSave = true, m_meteorShowerYMin = 980, m_meteorShowerYMax = 1010 })
lowGravity = New("CEnvironment", { m_minDay = 2, m_duration = 120, m_unitsGravityMult = 0.4 })
luckyStars = New("CEnvironment", { m_isNightEnv = true, m_minDay = 1, m_duration = 200, m_criticalMult = 3, m_monsterDropMult = 1.5 })
sharkRain = New("CEnvironment", { m_minDay = 8, m_duration = 90, m_rainQuantityModifier = 2, m_rainSharksYMin = 950, m_rainSharksYMax = 1000 })

recipesBuilding = Group("Building", {
	R("autoBuilderMK1", 1, "metalScrap", 10, "iron", 5),
	R("wallWood", 4, "wood", 2),
	R("platform", 4, "wood", 1),
	R("door", 1, "wood", 4),
	R("backwall", 4, "wood", 1, "rock", 1),
	R("wallConcrete", 4, "rock", 4, "iron", 1),
	R("wallReinforced", 4, "rock", 4, "titanium", 1),
	R("wood", 1, "deadPlant", 3),
	R("dirt", 4, "rock", 2, "deadPlant", 1) })
recipesElectricity = Group("Electricity", {
	R("electricWire", 10, "copper", 1),
	R("light", 2, "iron", 1, "copper", 1),
	R("lightSticky", 2, "iron", 1, "copper", 1, "crystal", 1),
	R("lightSun", 1, "aluminium", 2, "crystalLight", 2),
	R("generatorSun", 1, "iron", 4, "copper", 4, "crystal", 2),
	R("generatorWater", 1, "aluminium", 4, "copper", 4),
	R("elecSwitch", 1, "iron", 1, "copper", 2),
	R("elecSwitchPush", 1, "iron", 1, "copper", 2),
	R("elecSwitchRelay", 1, "iron", 1, "copper", 3),
	R("elecCross", 1, "copper", 2),
	R("elecAND", 1, "copper", 2, "gold", 1),
	R("elecOR", 1, "copper", 2, "gold", 1),
	R("elecXOR", 1, "copper", 2, "gold", 1),
	R("elecNOT", 1, "copper", 2, "gold", 1),
	R("elecClock", 1, "copper", 2, "gold", 1),
	R("elecToggle", 1, "copper", 2, "gold", 1),
	R("elecDelay", 1, "copper", 2, "gold", 1),
	R("elecWaterSensor", 1, "copper", 2, "aluminium", 1),
	R("elecProximitySensor", 1, "copper", 2, "crystal", 1),
	R("elecDistanceSensor", 1, "copper", 2, "crystalLight", 1),
	R("elecAlarm", 1, "copper", 2, "iron", 1) })
recipesMachines = Group("Machines", {
	R("turret360", 1, "iron", 6, "copper", 2, "coal", 2),
	R("waterPump", 1, "iron", 4, "aluminium", 2),
	R("teleport", 1, "titanium", 6, "uranium", 4, "crystalLight", 4),
	R("rocketEngine", 1, "titanium", 20, "uranium", 10, "thorium", 10),
	R("rocketTank", 1, "aluminium", 20, "titanium", 10),
	R("rocketTop", 1, "titanium", 10, "sapphire", 5, "lightonium", 5) })
recipesEquipment = Group("Equipment", {
	R("flashLight", 1, "iron", 2, "copper", 1),
	R("flashLightMK2", 1, "aluminium", 2, "crystalLight", 2),
	R("miniaturizorMK5", 1, "titanium", 10, "diamonds", 4, "thorium", 4),
	R("metalDetector", 1, "iron", 4, "gold", 2),
	R("waterDetector", 1, "iron", 2, "copper", 2),
	R("effeilGlasses", 1, "gold", 2, "crystal", 2),
	R("minimapper", 1, "aluminium", 4, "gold", 2),
	R("defenseShield", 1, "titanium", 6, "crystalLight", 4),
	R("armorMk3", 1, "titanium", 10, "sapphire", 4),
	R("drone", 1, "iron", 6, "copper", 4, "gold", 2),
	R("droneCombat", 1, "aluminium", 6, "uranium", 2, "drone", 1),
	R("droneWar", 1, "titanium", 8, "thorium", 4, "droneCombat", 1),
	R("potionHp", 1, "flowerBlue", 2, "deadPlant", 2),
	R("potionHpRegen", 1, "flowerWhite", 2, "fernRed", 2),
	R("potionCritics", 1, "fernRed", 2, "sulfur", 2),
	R("potionInvisibility", 1, "flowerBlue", 2, "crystalBlack", 1) })
recipesWeapons = Group("Weapons", {
	R("gunRifle", 1, "iron", 4, "coal", 2),
	R("gunZF0", 1, "iron", 6, "copper", 4, "gold", 1),
	R("gunFlamethrower", 1, "aluminium", 6, "sulfur", 6),
	R("gunLaserGatling", 1, "aluminium", 8, "crystalLight", 6, "gold", 4),
	R("gunParticlesShotgun", 1, "titanium", 8, "uranium", 6),
	R("gunParticlesSniper", 1, "titanium", 10, "thorium", 6, "sapphire", 2),
	R("gunStorm", 1, "titanium", 10, "lightonium", 6, "diamonds", 2) })

list_backgrounds = { bgSky, bgSkyNight, bgSkyRain, bgHills, bgMountains, bgCaves }
list_musics = { musicMenu, musicDayCalm, musicDayCaves, musicDayIsland, musicNight, musicBoss }
list_environments = { heatWave, storm, acidRain, mist, earthquake, eruption, eclipse, bloodMoon, emp, meteorShower, lowGravity, luckyStars, sharkRain }
list_recipesgroups = { recipesBuilding, recipesElectricity, recipesMachines, recipesEquipment, recipesWeapons }
aiMessagesSkipped = { "AI_6001" }
