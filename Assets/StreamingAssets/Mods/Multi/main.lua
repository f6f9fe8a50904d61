-- Multi: the multiplayer mode; it takes the shared descriptors from Solo.
mod = Create("CModeMulti")
mod.m_name = "Multi"
mod.m_modParent = "Solo"
mod.m_isMulti = true
mod.m_noPeacefulMode = false
mod.m_spriteClockYOffset = 0
params = Create("CParams")
