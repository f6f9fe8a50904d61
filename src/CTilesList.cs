/// <summary>
/// Lays out a character's animation tiles one after another on a single sheet. Starting at (startI,
/// startJ), each tile takes its next nbX cells, wrapping by modulo to the next row when the row
/// overflows, and a count of zero leaves that tile null. With the defaults on a 2048 sheet with 128
/// cells, stand takes column 0, run columns 1 and 2, jump 3, fight 4, hurt stays null, and dead
/// takes 5. No sprites are created here.
/// </summary>
public class CTilesList
{
	public CTile m_stand;
	public CTile m_run;
	public CTile m_jump;
	public CTile m_fight;
	public CTile m_hurt;
	public CTile m_dead;
	public CTile m_standWall;
	public CTile m_runWall;
	public CTile m_fightWall;
	public CTile m_hurtWall;
	public string m_texture;
	public int m_textureSize = G.m_atlasSize;

	public CTilesList(int startI = 0, int startJ = 0, int textureSize = 2048, int tileSize = 128, string texture = "",
										int nbStand = 1, int nbRun = 2, int nbJump = 1, int nbFight = 1, int nbHurt = 0, int nbDead = 1,
										int nbStandWall = 0, int nbRunWall = 0, int nbFightWall = 0, int nbHurtWall = 0)
	{
		m_texture = texture;
		m_textureSize = textureSize;
		int i = startI;
		int j = startJ;
		m_stand = CreateTile(ref i, ref j, nbStand, tileSize);
		m_run = CreateTile(ref i, ref j, nbRun, tileSize);
		m_jump = CreateTile(ref i, ref j, nbJump, tileSize);
		m_fight = CreateTile(ref i, ref j, nbFight, tileSize);
		m_hurt = CreateTile(ref i, ref j, nbHurt, tileSize);
		m_dead = CreateTile(ref i, ref j, nbDead, tileSize);
		m_standWall = CreateTile(ref i, ref j, nbStandWall, tileSize);
		m_runWall = CreateTile(ref i, ref j, nbRunWall, tileSize);
		m_fightWall = CreateTile(ref i, ref j, nbFightWall, tileSize);
		m_hurtWall = CreateTile(ref i, ref j, nbHurtWall, tileSize);
	}

	private CTile CreateTile(ref int i, ref int j, int nbImages, int tileSize)
	{
		if (nbImages == 0)
			return null;

		CTile tile = new CTile(i, j, nbImages, tileSize, tileSize){m_textureSize = m_textureSize};
		i += nbImages;

		if ((i+1)*tileSize > m_textureSize)
		{
			i %= m_textureSize/tileSize;
			j++;
		}

		return tile;
	}
}
