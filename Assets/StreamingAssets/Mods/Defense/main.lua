-- Defense: hold out night after night against hordes that grow stronger.
mod = Create("CModeDefense")
mod.m_name = "Defense"
mod.m_modParent = "Multi"
mod.m_isMulti = true
mod.m_noPeacefulMode = true
mod.m_spriteClockYOffset = 0
mod.m_endWaves_MultDamages = 1.1
mod.m_endWaves_MultHP = 1.1
params = Create("CParams")
params.m_nightDuration = 300
params.m_respawnDelay = 10
