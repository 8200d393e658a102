/*
 * Builds a tile level from a JSON map and keeps its objects up to date around the player. Start
 * reads five layers into grids flipped so y=0 is the bottom row, then rewrites border tiles with
 * PrettyTile. GenerateSolids then creates every solid and background tile once. Generate is called
 * from Start and about every 0.1 s from Update. Each call creates prefabs in a window around the
 * player's tile and destroys distant ones that have left that window. Every step after parsing
 * reads the width, height and grid fields that Start fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class Generation : MonoBehaviour
{
	public TextAsset mapjson;
	public Texture2D tiles;
	public Transform collisionblock;
	public Transform bgblock; 
	public Transform onewayblock; 

	/// <summary>
	/// Prefab ids in the two prefab layers are stored offset by 257, so map id 257 spawns
	/// prefabs[0], 258 spawns prefabs[1], and so on.
	/// </summary>
	public List<Transform> prefabs;
	
	/// <summary>
	/// Picks the top-row variants for grass tile 18 in PrettyTile; values other than 0 or 1 leave
	/// grass tiles unchanged.
	/// </summary>
	public int grasstype = 0;
    /// <summary>
    /// -1 means no window has been generated yet, so the first Generate call fills its whole window
    /// and skips the removal pass.
    /// </summary>
    private int lastx = -1;
    private int lasty = -1;


    /// <summary>
    /// Parent of every created tile and prefab, so their localPositions are grid coordinates times
    /// 16.
    /// </summary>
    private Transform levelContent;
	// Use this for initialization
	void Start ()
	{
		// Layers are read by index: 0 and 1 are background layers, 2 is the front (collision)
		// layer, and 3 and 4 are the front and background prefab layers.
		SimpleJSON.JSONNode map = SimpleJSON.JSON.Parse(mapjson.text);
		height = map["height"].AsInt;
		width = map["width"].AsInt;
		SimpleJSON.JSONNode mapData = map["layers"][2]["data"];
        SimpleJSON.JSONNode mapDataBG = map["layers"][0]["data"];
        SimpleJSON.JSONNode mapDataBG2 = map["layers"][1]["data"];

        tiledata = new int[width, height];
        bgdata = new int[width, height];
        bg2data = new int[width, height];


        tiledata_raw = new int[width, height];
		bgdata_raw = new int[width, height];
        bg2data_raw = new int[width, height];
        SimpleJSON.JSONNode prefabMapData = map["layers"][3]["data"];
        prefabdata = new int[width, height];

        SimpleJSON.JSONNode prefabMapDataBG = map["layers"][4]["data"];
        prefabdatabg = new int[width, height];

        datatile_ids = new int[width, height];

        int currid = 0;

        // JSON data is row-major from the top. Rows are flipped here, e.g. with width 10 and
        // height 5, JSON index 3 (x=3, y=0) lands at [3,4].
        for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
            {
                tiledata_raw[x, height-y-1] = mapData[y * width + x].AsInt;
                bgdata_raw[x, height-y-1] = mapDataBG[y * width + x].AsInt;
                bg2data_raw[x, height - y - 1] = mapDataBG2[y * width + x].AsInt;

                prefabdata[x, height - y - 1] = prefabMapData[y * width + x].AsInt;
                prefabdatabg[x, height - y - 1] = prefabMapDataBG[y * width + x].AsInt;



                // Prefab indices 13 and 45 get consecutive ids from 1 in scan order. If both
                // prefab layers have one in the same cell, the background one overwrites it with
                // the later id.
                if (prefabdata[x, height - y - 1] - 257 == 13 || prefabdata[x, height - y - 1] - 257 == 45)
                {
                    currid += 1;
                    datatile_ids[x, height - y - 1] = currid;
                }

                if (prefabdatabg[x, height - y - 1] - 257 == 13 || prefabdatabg[x, height - y - 1] - 257 == 45)
                {
                    currid += 1;
                    datatile_ids[x, height - y - 1] = currid;
                }



            }


        // PrettyTile reads neighbours from the raw grids, so it runs in a second pass, after every
        // raw cell is filled. The second background layer is copied without reshaping.
        for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
			{
                tiledata[x, y] = PrettyTile(tiledata_raw[x, y], x, y,true);
                bgdata[x, y] = PrettyTile(bgdata_raw[x, y], x, y,false);
                bg2data[x, y] = bg2data_raw[x,y];
            }

        // The per-level list gets one zero per counted id only the first time this level is
        // loaded, so entries already stored for it are kept.
        if (GameFlow.tiledata.ContainsKey(GameFlow.level) == false)
        {
            GameFlow.tiledata.Add(GameFlow.level, new List<int>());
            for (int i = 0; i < currid; i += 1)
            {
                GameFlow.tiledata[GameFlow.level].Add(0);
            }
        }





        // Sits at z -1 relative to this object; the z values given to children below are local to
        // it.
        levelContent = new GameObject("LevelContent").transform;
		levelContent.position = new Vector3 (transform.position.x, transform.position.y, -1f);
		
		tileTransforms = new Transform[width, height];
		bgTransforms = new Transform[width, height];
        bg2Transforms = new Transform[width, height];
        // One cached sprite slot per cell of a 16x16 tile sheet, so tile numbers 1 through 256 are
        // usable.
        tilesprites = new Sprite[16*16];
		prefabTransforms = new Transform[width, height];
        prefabTransformsbg = new Transform[width, height];

        // Both calls need the grids and transform arrays above, and Generate also needs the player
        // from GameFlow.
        GenerateSolids();
        Generate();
	}
		
	private float timer = 0f;

    // Update is called once per frame
    void Update ()
	{
        // Throttles Generate to about ten calls per second instead of once per frame.
        timer += Time.deltaTime;
        if (timer > 0.1f)
        {
            timer = 0;
            Generate();
        }   
	}

	int width;
	int height;

	int[,] tiledata;
	int[,] tiledata_raw;
	int[,] bgdata;
	int[,] bg2data;
	int[,] bgdata_raw;
	int[,] bg2data_raw;

	int[,] prefabdata;
    int[,] prefabdatabg;

    /// <summary>
    /// Holds the id given to each shrine prefab cell, read when that prefab is created in Generate.
    /// </summary>
    int[,] datatile_ids;

    Transform[,] prefabTransforms;
    Transform[,] prefabTransformsbg;


    Transform[,] tileTransforms;
	Transform[,] bgTransforms;
	Transform[,] bg2Transforms;
	Sprite[] tilesprites;

	/// <summary>
	/// Runs once from Start. It creates a block for every non-zero cell of the shaped front and
	/// both background grids, at different z depths, and shares one cached sprite per tile number.
	/// </summary>
	void GenerateSolids()
	{
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				//Generate blocks
				int tilenum = tiledata[x,y];
				if (tilenum != 0)
				{
					Transform t;

					// Tile 4 and 164 to 166 become one-way blocks. Tiles 18, 82, 130 and 85 use
					// the background block. Any other non-zero tile is a collision block.
					if (tilenum == 4 || tilenum == 164 || tilenum == 165 || tilenum == 166)
					{
						t = Instantiate(onewayblock);
						t.parent = levelContent;
						t.localPosition = new Vector3(x*16, y*16, 1.1f);
					}
					else if (tilenum == 18 || tilenum == 82 || tilenum == 130 || tilenum == 85)
                    {
                        t = Instantiate(bgblock);
                        t.parent = levelContent;
                        t.localPosition = new Vector3(x * 16, y * 16, 0.1f);
                    }
					else
					{
						t = Instantiate(collisionblock);
						t.parent = levelContent;
						t.localPosition = new Vector3(x*16, y*16, 0.1f);
					}
					tileTransforms[x,y] = t;

					// The sheet has 16-pixel tiles at an 18-pixel stride with a 1-pixel border,
					// and rows are flipped because texture y starts at the bottom. For tile 18:
					// index 17, tilex 1, tiley 14, so the rect starts at (19, 253).
					int tilex = (tilenum-1) % 16;
					int tiley = 15 - ((tilenum-1) / 16);

					if (tilenum < 0) { Debug.Log(x + " "  + y); }

					// The sprite is created only on first use of a tile number; later cells reuse
					// it.
					if (tilesprites[tilenum-1] == null)
						tilesprites[tilenum-1] = Sprite.Create(tiles, new Rect(tilex*(16+2)+1, tiley*(16+2)+1, 16, 16), new Vector2(0.5f, 0.5f),1f);
					
					t.GetComponent<SpriteRenderer>().sprite = tilesprites[tilenum-1];
					t.name = NameTile(tilenum);
				}

				// Background tiles sit behind the front tiles at z 1.2 and get no name.
				tilenum = bgdata[x,y];
				if (tilenum != 0)
				{
					Transform t = Instantiate(bgblock);
					t.parent = levelContent;
					t.localPosition = new Vector3(x*16, y*16, 1.2f);
					bgTransforms[x,y] = t;

					int tilex = (tilenum-1) % 16;
					int tiley = 15 - ((tilenum-1) / 16);

					if (tilesprites[tilenum-1] == null)
						tilesprites[tilenum-1] = Sprite.Create(tiles, new Rect(tilex*(16+2)+1, tiley*(16+2)+1, 16, 16), new Vector2(0.5f, 0.5f), 1f);
					
					t.GetComponent<SpriteRenderer>().sprite = tilesprites[tilenum-1];
				}

                // The second background layer is drawn at z 1.11, between the one-way blocks and
                // the first background layer.
                tilenum = bg2data[x, y];
                if (tilenum != 0)
                {
                    Transform t = Instantiate(bgblock);
                    t.parent = levelContent;
                    t.localPosition = new Vector3(x * 16, y * 16, 1.11f);
                    bg2Transforms[x, y] = t;

                    int tilex = (tilenum - 1) % 16;
                    int tiley = 15 - ((tilenum - 1) / 16);

                    if (tilesprites[tilenum - 1] == null)
                        tilesprites[tilenum - 1] = Sprite.Create(tiles, new Rect(tilex * (16 + 2) + 1, tiley * (16 + 2) + 1, 16, 16), new Vector2(0.5f, 0.5f), 1f);

                    t.GetComponent<SpriteRenderer>().sprite = tilesprites[tilenum - 1];
                }
            }
		}
	}

	/// <summary>
	/// The window reaches 23 tiles either side of the player's tile in x and 18 in y, clamped to
	/// the map. Cells that were in the previous window but are outside the new one may lose their
	/// prefabs. Cells in the new window but not the previous one get prefabs where none exist.
	/// </summary>
	public void Generate()
	{
        Vector3 playerPos = GameFlow.Instance.player.transform.localPosition;
        // Example: a player at local (400, 200) is on tile (25, 12), giving an x range of 2 to 48
        // and a y range from 0 to min(height, 30).
        int tileX = (int)(playerPos.x / 16);
        int tileY = (int)(playerPos.y / 16);
        int genWidth = 23;
        int genHeight = 18;
        
        if(lastx != -1)
        {
            for(int y = BoundY(lasty - genHeight); y < BoundY(lasty + genHeight); y += 1)
            {
                for (int x = BoundX(lastx - genWidth); x < BoundX(lastx + genWidth); x += 1)
                {
                    if (y < BoundY(tileY - genHeight) || y >= BoundY(tileY + genHeight) || x < BoundX(tileX - genWidth) || x >= BoundX(tileX + genWidth))
                    {

                        if (prefabTransforms[x, y] != null)
                        {
                            // A prefab is destroyed only if its squared world distance from the
                            // player exceeds 22500 (more than 150 units). Nearer ones stay even
                            // outside the window.
                            if(Mathf.Pow(prefabTransforms[x,y].transform.position.x - GameFlow.Instance.player.transform.position.x, 2) + Mathf.Pow(prefabTransforms[x,y].transform.position.y - GameFlow.Instance.player.transform.position.y, 2) > 22500)
                            {
                                // Unity reports a destroyed object as equal to null, so the null
                                // checks in the creation pass below let this cell be filled again
                                // later.
                                Destroy(prefabTransforms[x, y].gameObject);
                            }
                            
                        }
                        if (prefabTransformsbg[x, y] != null)
                        {
                            if (Mathf.Pow(prefabTransformsbg[x, y].transform.position.x - GameFlow.Instance.player.transform.position.x, 2) + Mathf.Pow(prefabTransformsbg[x, y].transform.position.y - GameFlow.Instance.player.transform.position.y, 2) > 22500)
                            {
                                Destroy(prefabTransformsbg[x, y].gameObject);
                            }

                        }
                    }
                }
            }
        }


        for (int y = BoundY(tileY - genHeight); y < BoundY(tileY + genHeight); y += 1)
        {
            for (int x = BoundX(tileX - genWidth); x < BoundX(tileX + genWidth); x += 1)
            {
                //Generate new blocks, where the map was previously not generated
                if (lastx == -1 || y < BoundY(lasty - genHeight) || y >= BoundY(lasty + genHeight) || x < BoundX(lastx - genWidth) || x >= BoundX(lastx + genWidth))
                {

                    // Only cells not covered by the previous window are visited, and the null
                    // check keeps an existing prefab from being duplicated.
                    int tileID = prefabdata[x, y];

                    if (tileID != 0 && prefabTransforms[x, y] == null)
                    {
                        Transform t2 = Instantiate(prefabs[tileID - 257]);
                        t2.parent = levelContent;
                        // The random z offset in [0, 0.1) varies draw depth between neighbouring
                        // prefabs. Front prefabs fall in 0.9 to 1.0, background ones in 1.01 to
                        // 1.11.
                        t2.localPosition = new Vector3(x * (16), y * (16), 0.9f + Random.Range(0,0.1f));
                        prefabTransforms[x, y] = t2;
                        // These two prefab indices need a StoneShrine component and receive the id
                        // numbered in Start.
                        if (tileID - 257 == 13 || tileID - 257 == 45)
                        {
                            t2.GetComponent<StoneShrine>().id = datatile_ids[x, y];
                        }
                    }

                    tileID = prefabdatabg[x, y];

                    if (tileID != 0 && prefabTransformsbg[x, y] == null)
                    {
                        Transform t = Instantiate(prefabs[tileID -257]);
                        t.parent = levelContent;
                        t.localPosition = new Vector3(x * (16), y * (16), 1.01f + Random.Range(0, 0.1f));
                        prefabTransformsbg[x, y] = t;
                        if (tileID - 257 == 13 || tileID - 257 == 45)
                        {
                            t.GetComponent<StoneShrine>().id = datatile_ids[x, y];
                        }
                    }


                }
            }
        }

       



        // Recorded so the next call can tell which cells are newly in range and which have left
        // it.
        lastx = tileX;
        lasty = tileY;

	}
	
	/// <summary>
	/// Replaces a base tile with a border variant from a 3x3 block of the sheet based on its open
	/// neighbours. Tile numbers it does not handle are returned unchanged.
	/// </summary>
	int PrettyTile(int tilenum, int x, int y, bool isfront)
	{
		if (tilenum == 18) //grass
		{
            if(grasstype == 0)
                return NineSide(new int[]{1},new int[]{2},new int[]{3},
				                new int[]{17},new int[]{18},new int[]{19},
				                new int[]{33},new int[]{34},new int[]{35}, x, y, 18, isfront);
			else if (grasstype == 1)
				return NineSide(new int[] { 151 }, new int[] { 152 }, new int[] { 153 },
								new int[] { 17 }, new int[] { 18 }, new int[] { 19 },
								new int[] { 33 }, new int[] { 34 }, new int[] { 35 }, x, y, 18, isfront);
		}
		else if (tilenum == 24)
		{
            int goldi = 24;

            // The centre of tile 24 is one of four tiles chosen at random per cell.
            goldi = RandList(new int[] { 24, 55, 56,57 });
            return NineSide(new int[]{7},new int[]{8},new int[]{9},
											new int[]{23},new int[]{goldi},new int[]{25},
											new int[]{39},new int[]{40},new int[]{41}, x, y, 24, isfront);
		}
		else if (tilenum == 27)
		{
			// Repeated entries weight the draw: 27 is picked half the time and 59, 60 and 61 a
			// sixth each.
			return NineSide(new int[]{10},new int[]{11},new int[]{12},
											new int[]{26},new int[]{27,27,27,59,60,61},new int[]{28},
											new int[]{42},new int[]{43},new int[]{44}, x, y, 27, isfront);
		}
		else if (tilenum == 30)
		{
            int type = NineSide(new int[] { 13 }, new int[] { 14 }, new int[] { 15 },
                                            new int[] { 29 }, new int[] { 30, 30, 30, 61, 62, 63 }, new int[] { 31 },
                                            new int[] { 45 }, new int[] { 46 }, new int[] { 47 }, x, y, 30, isfront);

            // A centre piece of tile 30 next to tile 27 is swapped for a joining tile. The checks
            // run above, below, right, then left, and the first match wins.
            if (type == 30 || type == 61 || type == 62 || type == 63)
            {
                if(AtPosition(x, y+1, isfront) == 27) { type = 104; } else
                if (AtPosition(x, y-1, isfront) == 27) { type = 72; } else
                if (AtPosition(x+1, y, isfront) == 27) { type = 87; } else
                if (AtPosition(x-1, y, isfront) == 27) { type = 89; }
            }

            return type;
        }
		else if (tilenum == 82)
		{
			return NineSide(new int[]{65},new int[]{66},new int[]{67},
											new int[]{81},new int[]{82},new int[]{83},
											new int[]{97},new int[]{98},new int[]{99}, x, y, 82, isfront);
		}
        else if (tilenum == 130)
        {
            return NineSide(new int[] { 113 }, new int[] { 114 }, new int[] { 115 },
                                            new int[] { 129 }, new int[] { 130 }, new int[] { 131 },
                                            new int[] { 145 }, new int[] { 146 }, new int[] { 147 }, x, y, 130, isfront);
        }
        else if (tilenum == 133)
        {
            return NineSide(new int[] { 116 }, new int[] { 117 }, new int[] { 118 },
                                            new int[] { 132 }, new int[] { 133, 119,120,121 }, new int[] { 134 },
                                            new int[] { 148 }, new int[] { 149 }, new int[] { 150 }, x, y, 133, isfront);
        }
        else if (tilenum == 136)
        {
            return NineSide(new int[] { 135 }, new int[] { 136 }, new int[] { 137 },
                                            new int[] { 17 }, new int[] { 18 }, new int[] { 19 },
                                            new int[] { 33 }, new int[] { 34 }, new int[] { 35 }, x, y, 18, isfront);
        }
        else if (tilenum == 85)
        {
            return NineSide(new int[] { 68 }, new int[] { 69 }, new int[] { 70 },
                                            new int[] { 84 }, new int[] { 85 }, new int[] { 86 },
                                            new int[] { 100 }, new int[] { 101 }, new int[] { 102 }, x, y, 85, isfront);
        }
        else if (tilenum == 178)
        {
            return NineSide(new int[] { 161 }, new int[] { 162 }, new int[] { 163 },
                                            new int[] { 177 }, new int[] { 178 }, new int[] { 179 },
                                            new int[] { 193 }, new int[] { 194 }, new int[] { 195 }, x, y, 178, isfront);
        }
        else if (tilenum == 156)
        {
            return NineSide(new int[] { 139 }, new int[] { 140 }, new int[] { 141 },
                                            new int[] { 155 }, new int[] { 156 }, new int[] { 157 },
                                            new int[] { 171 }, new int[] { 172 }, new int[] { 173 }, x, y, 156, isfront);
        }


        
        return tilenum;
	}
	
	/// <summary>
	/// A neighbour counts as open if it is 0, out of bounds, or 4. Top takes priority over bottom
	/// and right over left. For example, a one-tile-wide column's top tile becomes the top-right
	/// variant. Each chosen list is drawn from at random.
	/// </summary>
	int NineSide(int[] topleft, int[] top, int[] topright,
	                          int[] midleft, int[] mid, int[] midright,
	                          int[] botleft, int[] bot, int[] botright, int x, int y, int origintile, bool isfront)
	{
        if (AtPosition (x, y+1, isfront) == 0 || AtPosition (x, y+1, isfront) == 4) //top line
        {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x+1, y, isfront) == 4)
            {
                return(RandList(topright));
            }
        	else if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x-1, y, isfront) == 4)
            {
                return(RandList(topleft));
            }
            else
            {
            	return(RandList(top));
            }
        }
        else if (AtPosition(x, y-1, isfront) == 0 || AtPosition(x, y-1, isfront) == 4) //bot line
        {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x+1, y, isfront) == 4)
            {
                return(RandList(botright));
            }
        	else if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x-1, y, isfront) == 4)
            {
                return(RandList(botleft));
            }
            else
            {
            	return(RandList(bot));
            }
        }
        else
        {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x+1, y, isfront) == 4)
            {
                return(RandList(midright));
            }
        	else if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x-1, y, isfront) == 4)
            {
                return(RandList(midleft));
            }
            else
            {
            	return(RandList(mid));
            }
        }
	}
	
	/// <summary>
	/// Reads the unshaped grid so shaping one cell is not affected by cells already reshaped.
	/// Anything off the map reads as 0 (empty).
	/// </summary>
	int AtPosition(int x, int y, bool isfront)
	{
		if (y >= height || y < 0 || x >= width || x < 0)
		{
			return 0;
		}
		else
		{
			if (isfront)
				return tiledata_raw[x,y];
			else
				return bgdata_raw[x,y];
		}
	}
	
	/// <summary>
	/// Only front-layer tiles are named. Values up to 3, including zero and negatives, fall into
	/// the first branch.
	/// </summary>
	string NameTile(int tilenum)
	{
		if (tilenum <= 3)
			return "Grass";
		else if (4 <= tilenum && tilenum <= 6)
			return "Wood";
		else if (65 <= tilenum && tilenum <= 67)
			return "Dirt";
		else if (68 <= tilenum && tilenum <= 70)
			return "Stone";
		else
			return string.Format("CollisionBlock {0}", tilenum);
	}
	
	/// <summary>
	/// The int overload of Random.Range excludes its maximum, so every entry is equally likely. The
	/// list must be non-empty.
	/// </summary>
	int RandList(int[] list)
	{
		return list[Random.Range(0, list.Length)];
	}

    /// <summary>
    /// The upper clamp is width or height itself, not minus one, because callers use these as
    /// exclusive loop ends.
    /// </summary>
    int BoundY(int input) { return Mathf.Max(0, Mathf.Min(height, input)); }
    int BoundX(int input) { return Mathf.Max(0, Mathf.Min(width, input)); }
}
