-- UnderTheSea: caverns under a sea that reaches row 900, with islands above it.
mod = Create("CModeUnderTheSea")
mod.m_name = "UnderTheSea"
mod.m_modParent = "Multi"
mod.m_isMulti = true
mod.m_noPeacefulMode = false
mod.m_spriteClockYOffset = 0
params = Create("CParams")
params.m_sunLightYMin = 530
params.m_sunLightYMax = 1023
params.m_rainY = 1000
