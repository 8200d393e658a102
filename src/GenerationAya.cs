/*
 * Loads an exported tile map from JSON into per-layer grids and picks the edge variant of each
 * terrain tile from its neighbours. Background sprites are created only around the player's tile
 * position. Start reads the layers, flipping the rows so y = 0 is the bottom row, and counts the
 * marked cells. It then runs PrettyTile over the finished raw grids and builds the first window.
 * Update rebuilds that window every tenth of a second, and EndGeneration makes Update slide the
 * whole level downwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;

public class GenerationAya : MonoBehaviour
{
    /// <summary>
    /// Source map whose layers array must hold at least five layers, each with a flat data array of
    /// width * height tile numbers.
    /// </summary>
    public TextAsset mapjson;
    /// <summary>
    /// Sprite sheet cut into 16x16 cells on an 18-pixel pitch, 16 cells wide and 16 high.
    /// </summary>
    public Texture2D tiles;
    public Transform collisionblock;
    public Transform bgblock;
    public Transform onewayblock;
	public List<Transform> prefabs;
	/// <summary>
	/// Chooses which top-edge tiles base tile 18 gets in PrettyTile: 0 gives 1-3 and 1 gives
	/// 151-153.
	/// </summary>
	public int grasstype;
    public Transform levelContent;

    int height;
    int width;
    /// <summary>
    /// Final foreground tile numbers after edge selection, indexed [x, y] with y = 0 at the bottom.
    /// </summary>
    int[,] tiledata;
    /// <summary>
    /// Foreground tile numbers as exported; neighbour tests in NineSide always read these raw
    /// grids, never the picked variants.
    /// </summary>
    int[,] tiledata_raw;
    int[,] bgdata;
    int[,] bg2data;
    int[,] bgdata_raw;
    int[,] bg2data_raw;
    Transform[,] tileTransforms;
    Transform[,] bgTransforms;
    Transform[,] bg2Transforms;
    Sprite[] tilesprites;
    int[,] prefabdata;
    Transform[,] prefabTransforms;
    int[,] prefabdatabg;
    Transform[,] prefabTransformsbg;
    
    /// <summary>
    /// Running number, counted from 1, for each marked cell in the fifth layer; cells that are not
    /// marked stay 0.
    /// </summary>
    int[,] datatile_ids;
    /// <summary>
    /// -1 until the first Generate call, which tells Generate to visit the whole window instead of
    /// only the newly entered strip.
    /// </summary>
    int lastx = -1;
    int lasty = -1;
    /// <summary>
    /// Total distance the level has been slid down in fast mode; it is added back to the player's y
    /// so tile rows are still counted in level coordinates.
    /// </summary>
    float falseheight;
    
    bool fastmode;
    float timer;
    
    /// <summary>
    /// Switches Update into fast mode; from then on levelContent moves down 100 units per second of
    /// gameplay time.
    /// </summary>
    public void EndGeneration(float stageheight) {
    	
    	fastmode = true;
    }
    
    void Start () {
        JSONNode mapnode = JSON.Parse(mapjson.text);
        height = mapnode["height"].AsInt;
        width = mapnode["width"].AsInt;
        // Layer order in the export: index 2 is foreground, 0 and 1 are the two background layers,
        // 3 and 4 are the object layers.
        JSONNode fgnode = mapnode["layers"][2]["data"];
        JSONNode bgnode = mapnode["layers"][0]["data"];
		JSONNode bg2node = mapnode["layers"][1]["data"];
        tiledata = new int[width, height];
        bgdata = new int[width, height];
        bg2data = new int[width, height];
        tiledata_raw = new int[width, height];
        bgdata_raw = new int[width, height];
        bg2data_raw = new int[width, height];
        JSONNode prefabnode = mapnode["layers"][3]["data"];
        prefabdata = new int[width, height];
        JSONNode prefabbgnode = mapnode["layers"][4]["data"];
	    prefabdatabg = new int[width, height];
	     
		datatile_ids = new int[width, height];
		
        int idcount = 0;
        for (int yy = 0; yy < height; yy++) {
		    for (int xx = 0; xx < width; xx++) {
		    
		            // JSON rows run from the top down, so row yy is stored at height - yy - 1;
		            // with height 40, the first JSON row becomes y = 39.
		            tiledata_raw[xx, height - yy - 1] = fgnode[yy * width + xx].AsInt;
		            bgdata_raw[xx, height - yy - 1] = bgnode[yy * width + xx].AsInt;
		            bg2data_raw[xx, height - yy - 1] = bg2node[yy * width + xx].AsInt;
		            
		            prefabdata[xx, height - yy - 1] = prefabnode[yy * width + xx].AsInt;
		            prefabdatabg[xx, height - yy - 1] = prefabbgnode[yy * width + xx].AsInt;
		        // Object-layer cells whose value minus 257 is 13 or 45 are numbered in scan order:
		        // top row first, left to right.
		        if (prefabdatabg[xx, height - yy - 1] - 1 - 256 == 13 || prefabdatabg[xx, height - yy - 1] - 1 - 256 == 45) {
		            idcount++;
		            datatile_ids[xx, height - yy - 1] = idcount;
		        }
		    }  
        }
        // Edge selection runs in a second pass because PrettyTile reads neighbours on every side,
        // so each raw grid must be filled first.
        for (int yy = 0; yy < height; yy++) {
		    for (int xx = 0; xx < width; xx++) {
		        tiledata[xx, yy] = PrettyTile(tiledata_raw[xx, yy], xx, yy, true);
		        bgdata[xx, yy] = PrettyTile(bgdata_raw[xx, yy], xx, yy, false);
		        bg2data[xx, yy] = bg2data_raw[xx, yy];
			        
		    }
		}
		
		// A level's list is made only the first time the level is loaded, with one 0 per numbered
		// cell; values already stored survive a reload.
		if (!GameFlow.tiledata.ContainsKey(GameFlow.level)) {
		    GameFlow.tiledata.Add(GameFlow.level, new List<int>());
		    for (int i = 0; i < idcount; i++) {
		        GameFlow.tiledata[GameFlow.level].Add(0);
		    }		    
		}
        // set up tile info
        tileTransforms = new Transform[width, height];
        bgTransforms = new Transform[width, height];
        bg2Transforms = new Transform[width, height];
        tilesprites = new Sprite[256];
        // instance
        prefabTransforms = new Transform[width, height];
	    prefabTransformsbg = new Transform[width, height];

        // Builds the full window around the player at once, so the visible area is filled before
        // the first frame.
        Generate();
	}
	
	void Update () {
        // update every tenth of a second
        timer += Time.deltaTime;
        if (timer > 0.1f)
        {
            timer = 0f;
            Generate();
        }
        
        if (fastmode) {
        
            falseheight += GameFlow.Instance.gameplayDeltaTime() * 100f;
            
              levelContent.position = new Vector3(levelContent.position.x, levelContent.position.y - GameFlow.Instance.gameplayDeltaTime() * 100f, levelContent.position.z);
        
        }
        

	}
	
	// Generates at Player
    void Generate()
    {
        // Tiles are 16 units apart, so dividing the player's local position by 16 gives the tile
        // column and row.
        int playerX = (int)(GameFlow.Instance.player.localPosition.x / 16);
        int playerY = (int)((GameFlow.Instance.player.localPosition.y + falseheight) / 16);
        
        int rangeX = 25;
        int rangeY = 20;
        
        // BoundY clamps only the lower end, so y can pass height; y % height then wraps to repeat
        // the map rows vertically.
        for (int y = BoundY(playerY - rangeY); y < BoundY(playerY + rangeY); y++)
        {
            for (int x = BoundX(playerX - rangeX); x < BoundX(playerX + rangeX); x++)
            {
                // only tiles that were outside the previous range
                if (lastx == -1 || y < BoundY(lasty - rangeY) || y >= BoundY(lasty + rangeY) || x < BoundX(lastx - rangeX) || x >= BoundX(lastx + rangeX))
                {
                    int tilenum = bgdata[x, y % height];
                    if (tilenum != 0)   //not air
                    {
                        //not instanced
                        if (this.bgTransforms[x, y % height] == null)
                        {
                            Transform newblock = GameObject.Instantiate(bgblock);
                            newblock.parent = levelContent;
                            newblock.localPosition = new Vector3(x * 16, y * 16, 1.2f);
                            this.bgTransforms[x, y % height] = newblock;
                            // Tile numbers start at 1 with 16 per sheet row; the row is counted
                            // from the top, while texture y runs up from the bottom. Tile 18 gives
                            // index 17, px = 1, py = 14, so the cut starts at pixel (19, 253).
                            int px = (tilenum - 1) % 16;
                            int py = 15 - ((tilenum - 1) / 16);

                            // Each sprite is made once and shared through the 256-slot cache, so
                            // tile numbers must be between 1 and 256.
                            if (tilesprites[tilenum - 1] == null)
                            {
                                tilesprites[tilenum - 1] = Sprite.Create(tiles, new Rect(px * 18 + 1, py * 18 + 1, 16, 16), new Vector2(0.5f, 0.5f), 1f);
                            }
                            newblock.GetComponent<SpriteRenderer>().sprite = tilesprites[tilenum - 1];
                        }
                        else
                        {
                            // An existing block is moved to the current y; because of wrapping,
                            // the same block serves every repeat of its row.
                            this.bgTransforms[x, y % height].localPosition = new Vector3(x * 16, y * 16, 1.2f);
                        }
                    }
                }
            }
        }
        lastx = playerX;
        lasty = playerY;
    }
    
    /// <summary>
    /// Turns a base terrain tile into the right edge or middle variant, using its neighbours in the
    /// same layer; other tile numbers pass through unchanged.
    /// </summary>
    int PrettyTile(int tilenum, int x, int y, bool isfront) {
        
        if (tilenum == 18) {
            if (grasstype == 0) return NineSide(new int[] { 1 }, new int[] { 2 }, new int[] { 3 }, new int[] { 17 }, new int[] { 18 }, new int[] { 19 }, new int[] { 33 }, new int[] { 34 }, new int[] { 35 }, x, y, 18, isfront);
            if (grasstype == 1) return NineSide(new int[] { 151 }, new int[] { 152 }, new int[] { 153 }, new int[] { 17 }, new int[] { 18 }, new int[] { 19 }, new int[] { 33 }, new int[] { 34 }, new int[] { 35 }, x, y, 18, isfront);
        }
        if (tilenum == 24)
            return NineSide(new int[] { 7 }, new int[] { 8 }, new int[] { 9 }, new int[] { 23 }, new int[] { 24 }, new int[] { 25 }, new int[] { 39 }, new int[] { 40 }, new int[] { 41 }, x, y, 24, isfront);
        if (tilenum == 27)
            return NineSide(new int[] { 10 }, new int[] { 11 }, new int[] { 12 }, new int[] { 26 }, new int[] { 27, 27, 27, 59, 60, 61 }, new int[] { 28 }, new int[] { 42 }, new int[] { 43 }, new int[] { 44 }, x, y, 27, isfront);
        if (tilenum == 30) {
            int ret = NineSide(new int[] { 13 }, new int[] { 14 }, new int[] { 15 }, new int[] { 29 }, new int[] { 30, 30, 30, 61, 62, 63 }, new int[] { 31 }, new int[] { 45 }, new int[] { 46 }, new int[] { 47 }, x, y, 30, isfront);
            // A plain middle tile of 30 next to a 27 gets a transition tile instead. The checks
            // run above, below, right, then left, and the first match wins.
            if (ret == 30 || ret == 61 || ret == 62 || ret == 63) {
                if (AtPosition(x, y + 1, isfront) == 27)
                    ret = 104;
                else if (AtPosition(x, y - 1, isfront) == 27)
                    ret = 72;
                else if (AtPosition(x + 1, y, isfront) == 27)
                    ret = 87;
                else if (AtPosition(x - 1, y, isfront) == 27)
                    ret = 89;
            }
            return ret;
        }
        if (tilenum == 82)
            return NineSide(new int[] { 65 }, new int[] { 66 }, new int[] { 67 }, new int[] { 81 }, new int[] { 82 }, new int[] { 83 }, new int[] { 97 }, new int[] { 98 }, new int[] { 99 }, x, y, 82, isfront);
        if (tilenum == 130)
            return NineSide(new int[] { 113 }, new int[] { 114 }, new int[] { 115 }, new int[] { 129 }, new int[] { 130 }, new int[] { 131 }, new int[] { 145 }, new int[] { 146 }, new int[] { 147 }, x, y, 130, isfront);
        if (tilenum == 133)
            return NineSide(new int[] { 116 }, new int[] { 117 }, new int[] { 118 }, new int[] { 132 }, new int[] { 133, 119, 120, 121 }, new int[] { 134 }, new int[] { 148 }, new int[] { 149 }, new int[] { 150 }, x, y, 133, isfront);
        if (tilenum == 136)
            return NineSide(new int[] { 135 }, new int[] { 136 }, new int[] { 137 }, new int[] { 17 }, new int[] { 18 }, new int[] { 19 }, new int[] { 33 }, new int[] { 34 }, new int[] { 35 }, x, y, 18, isfront);
        if (tilenum == 85)
            return NineSide(new int[] { 68 }, new int[] { 69 }, new int[] { 70 }, new int[] { 84 }, new int[] { 85 }, new int[] { 86 }, new int[] { 100 }, new int[] { 101 }, new int[] { 102 }, x, y, 85, isfront);
        if (tilenum == 178)
            return NineSide(new int[] { 161 }, new int[] { 162 }, new int[] { 163 }, new int[] { 177 }, new int[] { 178 }, new int[] { 179 }, new int[] { 193 }, new int[] { 194 }, new int[] { 195 }, x, y, 178, isfront);
        return tilenum;
    }
    
    /// <summary>
    /// An empty neighbour is one with raw value 0 or 4. Empty above picks the top row, else empty
    /// below picks the bottom row, else the middle row. Within a row, empty to the right is checked
    /// before empty to the left. For example, a tile with air above and to its right gets topright.
    /// Repeated entries in a list weight the random pick, so 27 comes up half the time from its
    /// six-entry middle list.
    /// </summary>
    int NineSide(int[] topleft, int[] top, int[] topright, int[] midleft, int[] mid, int[] midright, int[] botleft, int[] bot, int[] botright, int x, int y, int origintile, bool isfront) {
        if (AtPosition(x, y + 1, isfront) == 0 || AtPosition(x, y + 1, isfront) == 4) {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x + 1, y, isfront) == 4)
                return RandList(topright);
            if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x - 1, y, isfront) == 4)
                return RandList(topleft);
            return RandList(top);
        } else if (AtPosition(x, y - 1, isfront) == 0 || AtPosition(x, y - 1, isfront) == 4)
        {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x + 1, y, isfront) == 4)
                return RandList(botright);
            if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x - 1, y, isfront) == 4)
                return RandList(botleft);
            return RandList(bot);
        } else
        {
            if (AtPosition(x + 1, y, isfront) == 0 || AtPosition(x + 1, y, isfront) == 4)
                return RandList(midright);
            if (AtPosition(x - 1, y, isfront) == 0 || AtPosition(x - 1, y, isfront) == 4)
                return RandList(midleft);
            return RandList(mid);
        }
    }
    
    /// <summary>
    /// Columns outside the map count as 0 (empty). Rows at or above height wrap around. Below the
    /// bottom row, it reads row 39 of the raw background at column x for either layer, so the map
    /// must be at least 40 rows high.
    /// </summary>
    int AtPosition(int x, int y, bool isfront) {
        if (x >= width || x < 0)
            return 0;
        if (y < 0)
            return bgdata_raw[x, 39];
        if (isfront) return tiledata_raw[x, y % height];
        return bgdata_raw[x, y % height];
    }
    
    string NameTile(int tilenum) {
        if (tilenum <= 3) return "Grass";
        if (tilenum >= 4 && tilenum <= 6) return "Wood";
        if (tilenum >= 65 && tilenum <= 67) return "Dirt";
        if (tilenum >= 68 && tilenum <= 70) return "Stone";
        return string.Format("CollisionBlock {0}", tilenum);
    }
    
    int RandList(int[] list) {
        // The integer Random.Range leaves out its upper bound, so every index from 0 to Length - 1
        // can be picked.
        return list[Random.Range(0, list.Length)];
    }

    int BoundY(int input)
    {
        return Mathf.Max(0, input);
    }
    int BoundX(int input)
    {
        // Clamps a column to 0..width; loops use x < bound, so width itself is never indexed.
        return Mathf.Max(0, Mathf.Min(width, input));
    }
}
