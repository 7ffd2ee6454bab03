/*
 * Runs one stage. Start loads saved progress, sizes the level by stage, and draws random wall,
 * door, power-up, ad-wall and enemy positions as playable-cell numbers. The first FixedUpdate
 * after Start lays out the grid to the camera's view and places every prefab. After that, each
 * FixedUpdate counts the stage clock down from 180 seconds, and after a loss it waits three
 * seconds before going back to stage selection or showing a stage ad that loads "stageInfo".
 * Progress and upgrades are kept in PlayerPrefs through loadData and saveData, and the public
 * statics carry state that other scripts read and set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BuildBackground : MonoBehaviour {

	public GameObject block,blockPlain,wall,adWall,bomb,bomber,enemyBalloon,enemyDungli,enemySherkhan,enemyOctopus,enemyKabila;
	public Text txtTemp;
	public Text txtTimer,txtStage,txtLife;
	Animator txtTimeFlash;
	Quaternion blockRotation;  
	Camera myCamera;  
	Vector3 myPos_Min;  
	Vector3 myPos_Max;  
	/// <summary>
	/// Highest column index of the grid; the build loop makes numOfCols + 1 columns, 51 here.
	/// </summary>
	int numOfCols = 50;
	/// <summary>
	/// Build state read by FixedUpdate: values below 10 count up each tick, 10 builds the grid on
	/// the next tick, and 11 or more means the grid is built.
	/// </summary>
	int isScreenBuild;
	/// <summary>
	/// Playable-cell numbers that hold a wall; the index of a value in this array decides the wall
	/// type.
	/// </summary>
	int[] wallRandom;
	int wallCount;
	/// <summary>
	/// doorLocation, powerUpsLocation and adPowerLocation are indices into wallRandom, not cell
	/// numbers.
	/// </summary>
	int doorLocation;
	int powerUpsLocation;
	int [] adPowerLocation;
	
	[HideInInspector]
	public static int stage = 1;
	public static int bombRange = 1;
	public static float bombTimer = 3;
	public static int lifeCount = 3;

	public static int stageTime;
	public static float first_block_x;
	public static float first_block_y;	
	int stageTimer;
	/// <summary>
	/// Playable-cell numbers for each enemy kind, sized per stage by InitEnemiesArray.
	/// </summary>
	int[] balloonLocations;
	int[] dungliLocations;
	int[] sherkhanLocations;
	int[] octopusLocations;
	int[] kabilaLocations;
	/// <summary>
	/// The Time.time after which a lost game moves on, set three seconds after the loss.
	/// </summary>
	public static float resetGame = 0;
	public static bool isGameOver,isGamePaused,blastBomb,wasAdDisplayed;
	public static int bombCount=0,bombTimerControl=0,wallPassThrough=0,bombPassThrough=0,bombProof=0, enemyAlive = 0;
	public static string tmpMessage = string.Empty;

	// Use this for initialization
	void resetVariables () {
		isScreenBuild = 0;
		resetGame = 0;
		isGameOver = false;
		isGamePaused = false;
		enemyAlive = 0;
		blastBomb = false;
		wasAdDisplayed = false;
		bombCount = 0;
		tmpMessage = string.Empty;
	}

	void Start () {
		resetVariables();
		loadData();
		blockRotation=Quaternion.Euler(new Vector3(0, 0, 0));  
		
		myCamera=GetComponent<Camera>();
		txtTimeFlash = txtTimer.GetComponent<Animator>();

		// Walls grow by 6 per stage, from 51 at stage 1, and reach the cap of 110 at stage 11,
		// where the formula gives 111.
		wallCount = (stage * 6) + 45;
		if(wallCount > 110) {
			wallCount = 110;
		}
		wallRandom = new int[wallCount];
		// One tenth of the walls, rounded up, are ad walls: 51 walls give 6.
		adPowerLocation = new int[Mathf.CeilToInt(wallCount * 0.1f)];
		// Draw order matters, because each later draw excludes the earlier picks. The door's
		// exclusion array holds a single 0, so index 0 is never the door either.
		doorLocation = generateRandoms(0, wallCount - 1, new int[1]);
		powerUpsLocation = generateRandoms(0, wallCount - 1, new int[]{doorLocation});
		FillAdPowerUps();
		FillWallArray();
		
		// InitEnemiesArray must run before FillEnemies, which sizes its exclusion list from these
		// arrays.
		InitEnemiesArray();
		FillEnemies();

		// Both start at 180 seconds; FixedUpdate then recomputes stageTimer from the time since
		// the level loaded.
		stageTime = stageTimer = 180;

		txtTimer.text = "TIME " + stageTime;
		txtStage.text = "STAGE " + stage;
		txtLife.text = "LIFE " + lifeCount;
		
		// When remote bomb control is owned, the blast button on the chosen side is shown at
		// three-quarter scale.
		if(bombTimerControl == 1) {
			if(PlayerPrefs.GetInt("controls") > 0 ) {
				GameObject.Find("btnBlastRight").GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f, 1f);
			} else {
				GameObject.Find("btnBlastLeft").GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f, 1f);
			}
		}
		// The "controls" preference picks the right-hand or left-hand layout; only the matching
		// pause toggle is scaled to full size.
		if(PlayerPrefs.GetInt("controls") > 0 ) {
			GameObject.Find("tglPlayPauseRight").GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		} else {
			GameObject.Find("tglPlayPauseLeft").GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		}
		isScreenBuild = 10;
	}

	void FixedUpdate () {
		txtTemp.text = tmpMessage;
		if(!isGamePaused) {
			// Whole seconds left: 12.7 s after the load gives 180 − 12 = 168.
			stageTimer = stageTime - Mathf.FloorToInt(Time.timeSinceLevelLoad);
			txtTimer.text = "TIME " + stageTimer;
			txtTimeFlash.SetInteger("timeValue", stageTimer);
			// Checked only while play runs: after a loss the clock stays at 0 while the ad shows or
			// the next scene loads, and GameOver must not take another life.
			if(stageTimer <= 0) {
				GameOver(true);
			}
		}
		
		// resetData sets lifeCount back to 3 after the last life is lost, so that case goes to
		// stage selection; with lives left, the stage ad path runs and "stageInfo" loads.
		if(isGameOver && Time.time >= resetGame) {
			isGameOver = false;
			if(lifeCount == 3) {
				SceneManager.LoadScene("stageSelection");
			} else {
				AdManager.SceneToLoad = "stageInfo";
				AdManager.Instance.showFullScreenAd(true);
			}
		}

		if(isScreenBuild < 10) {			
			isScreenBuild++;
		} else if(isScreenBuild == 10) {
			isScreenBuild++;
			// World corners of the screen at depth 1. The layout puts the bottom edge at −max.y,
			// so twice the top edge is taken as the visible height in world units.
			myPos_Min=myCamera.ScreenToWorldPoint(new Vector3(0, 0, 1));  
			myPos_Max=myCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 1)); 
			float screenHeight = (myPos_Max.y * 2);

			first_block_x=0;first_block_y=0;
			float last_block_x = 0;
			// The half-unit offset keeps the first block's centre inside the left edge, with
			// one-unit spacing after it.
			myPos_Min.x+=0.5f;
			// Covers columns 0 to numOfCols; each pass puts a block on the bottom row and a
			// blockPlain on the top row.
			for(int j=0;j <=numOfCols;j++)
			{	
				if(j==0)
				{
					first_block_x=myPos_Min.x;
					first_block_y=myPos_Min.y;   
				}
				
				Instantiate (block, myPos_Min, blockRotation);
				myPos_Min.y=myPos_Max.y;    // Place one at the top 
				Instantiate (blockPlain, myPos_Min, blockRotation);
				myPos_Min.y=-myPos_Max.y;   // Place one at the bottom
				last_block_x = myPos_Min.x;         
				myPos_Min.x+=1;  
			}

			// Interior rows start one unit above the bottom row.
			myPos_Min.y+=1;
			bool isplain = false;
			int playableCell = 1;
			int visitedCell = 1;
			int pos;
			GameObject placedWall;
			for(int i=1;i <=screenHeight-1;i++)   // Checking for Vertical
			{
				myPos_Min.x=first_block_x; 
				while(myPos_Min.x <= last_block_x) {
					// Odd rows make every non-border cell playable. Even rows keep the toggled
					// value, so playable cells fall only on odd columns, with pillars between
					// them. With 51 columns an odd row has 49 playable cells and an even row has
					// 25.
					if(i%2==1) {
						isplain = true;
					}
					
					// The first and last columns are always border blocks; the < 1 test catches
					// the last column despite float drift.
					if(myPos_Min.x == first_block_x || (last_block_x - myPos_Min.x) < 1) {
						isplain= false;
					}

					// The second cell of the first row, which is playable cell 1, is where the
					// bomber starts.
					if(visitedCell == 2) {
						bomber.transform.position = myPos_Min;
					}

					if(!isplain) {
						Instantiate (block, myPos_Min, blockRotation);
					} else {
						// playableCell numbers only the playable cells, from 1. A cell either holds a
						// wall, whose index in wallRandom picks door, power, ad or plain, or it may
						// hold an enemy.
						pos = System.Array.IndexOf(wallRandom, playableCell);
						if(pos >= 0) {
							// The door takes precedence over the power-up, and both take
							// precedence over ad walls; the draws exclude each other, so an index
							// matches only one of them.
							if(pos == doorLocation) {
								placedWall = Instantiate (wall, myPos_Min, blockRotation);
								placedWall.tag = "Door";
							} else if(pos == powerUpsLocation) {
								placedWall = Instantiate (wall, myPos_Min, blockRotation);
								placedWall.tag = "Power";
							} else if(System.Array.IndexOf(adPowerLocation, pos) >= 0) {
								placedWall = Instantiate (adWall, myPos_Min, blockRotation);
								placedWall.tag = "Ad";
							} else {
								placedWall = Instantiate (wall, myPos_Min, blockRotation);
								placedWall.tag = "Wall";
							}
						} else {
							// Enemy cells never match a wall cell; a cell that is in no list stays
							// empty.
							if(System.Array.IndexOf(balloonLocations, playableCell) >= 0) {
								Instantiate (enemyBalloon, myPos_Min, blockRotation);
							} else if(System.Array.IndexOf(dungliLocations, playableCell) >= 0) {
								Instantiate (enemyDungli, myPos_Min, blockRotation);
							} else if(System.Array.IndexOf(sherkhanLocations, playableCell) >= 0) {
								Instantiate (enemySherkhan, myPos_Min, blockRotation);
							} else if(System.Array.IndexOf(octopusLocations, playableCell) >= 0) {
								Instantiate (enemyOctopus, myPos_Min, blockRotation);
							} else if(System.Array.IndexOf(kabilaLocations, playableCell) >= 0) {
								Instantiate (enemyKabila, myPos_Min, blockRotation);
							}
						}
						// Only playable cells are counted, so cell numbers run in row order from
						// the bottom left.
						playableCell++;
					}
					isplain = !isplain;
					visitedCell++;
					myPos_Min.x+=1;
				}
				myPos_Min.y+=1;
			}
		} else if(enemyAlive == 0) {
			GameObject.Find("MainAudio").SendMessage ("playClip", "allClear");
			enemyAlive--;
		} 
		
		// Escape sets the pause flag, which stops the clock, and leaves for stage selection.
		if(Input.GetKeyDown(KeyCode.Escape))
        {
			isGamePaused = true;
			SceneManager.LoadScene("stageSelection");
        }
	}
	
	/// <summary>
	/// Each wall gets a distinct cell number from 1 to 339. Unfilled slots still hold 0, which is
	/// outside that range, so only earlier picks are excluded.
	/// </summary>
	void FillWallArray() {
		for(int i = 0; i < wallRandom.Length; i++) {
			wallRandom[i] = generateRandoms(1, 340, wallRandom);
		}
	}
	
	/// <summary>
	/// Ad-wall indices come from 1 to wallCount − 1 and are distinct from the door, from the
	/// power-up and from each other; slots 0 and 1 of the exclusion list hold the door and power-up
	/// indices.
	/// </summary>
	void FillAdPowerUps() {
		int[] tmpExceptionArray = new int[adPowerLocation.Length + 2];
		tmpExceptionArray[0] = doorLocation;
		tmpExceptionArray[1] = powerUpsLocation;
		for(int i = 0; i < adPowerLocation.Length; i++) {
			int rand = generateRandoms(1, wallCount, tmpExceptionArray);
			tmpExceptionArray[i + 2] = rand;
			adPowerLocation[i] = rand;
		}
	}

	/// <summary>
	/// All walls and enemies share one exclusion list, filled in the order walls, balloons, dungli,
	/// sherkhan, octopus, kabila, so no two land on the same cell. At stage 1, 51 walls and 8
	/// balloons give a 59-slot list.
	/// </summary>
	void FillEnemies() {
		int[] tmpArray = new int[wallRandom.Length + balloonLocations.Length + dungliLocations.Length + sherkhanLocations.Length + octopusLocations.Length + kabilaLocations.Length];
		for(int i = 0; i < wallRandom.Length; i++) {
			tmpArray[i] = wallRandom[i];
		}

		int rand;
		for(int i = 0; i < balloonLocations.Length; i++) {
			rand = generateRandoms(1, 340, tmpArray);
			tmpArray[i + wallRandom.Length] = rand;
			balloonLocations[i] = rand;
		}

		for(int i = 0; i < dungliLocations.Length; i++) {
			rand = generateRandoms(1, 340, tmpArray);
			tmpArray[i + wallRandom.Length + balloonLocations.Length] = rand;
			dungliLocations[i] = rand;
		}

		for(int i = 0; i < sherkhanLocations.Length; i++) {
			rand = generateRandoms(1, 340, tmpArray);
			tmpArray[i + wallRandom.Length + balloonLocations.Length + dungliLocations.Length] = rand;
			sherkhanLocations[i] = rand;
		}

		for(int i = 0; i < octopusLocations.Length; i++) {
			rand = generateRandoms(1, 340, tmpArray);
			tmpArray[i + wallRandom.Length + balloonLocations.Length + dungliLocations.Length + sherkhanLocations.Length] = rand;
			octopusLocations[i] = rand;
		}

		for(int i = 0; i < kabilaLocations.Length; i++) {
			rand = generateRandoms(1, 340, tmpArray);
			tmpArray[i + wallRandom.Length + balloonLocations.Length + dungliLocations.Length + sherkhanLocations.Length + octopusLocations.Length] = rand;
			kabilaLocations[i] = rand;
		}
	}
	
	/// <summary>
	/// Random.Range with ints excludes endPos, so results lie from startPos to endPos − 1. The
	/// values 1, 2 and numOfCols are never returned: as playable-cell numbers they are the bomber's
	/// cell, the cell to its right and, with 49 playable cells in the first row, the cell above it.
	/// A rejected draw is retried by recursion until a free value comes up.
	/// </summary>
	int generateRandoms(int startPos, int endPos, int[] exclusions) {
		int rand = Random.Range(startPos, endPos);

		if(System.Array.IndexOf(exclusions, rand) == -1 && rand != 1 && rand != 2 && rand != numOfCols) {
			return rand;
		} else {
			return generateRandoms(startPos, endPos, exclusions);
		}
	}
	
	/// <summary>
	/// PlayerPrefs returns 0 for a missing key, so the &gt; 0 tests keep the defaults on a first
	/// run. Each loaded upgrade also sets its UI label or toggle.
	/// </summary>
	void loadData() {
		if(PlayerPrefs.GetInt("stage") > 0) {
			stage = PlayerPrefs.GetInt("stage");
		}
		if(PlayerPrefs.GetInt("bombRange") > 0) {
			bombRange = PlayerPrefs.GetInt("bombRange");
			GameObject.Find("lblRange").GetComponent<Text>().text = bombRange + "X";
		}
		if(PlayerPrefs.GetFloat("bombTimer") > 0) {
			bombTimer = PlayerPrefs.GetFloat("bombTimer");
			// A timer below the default of 3 seconds marks the multi-bomb upgrade.
			if(bombTimer < 3) {
				GameObject.Find("tglMultiBomb").GetComponent<Toggle>().isOn = true;
			}
		}
		if(PlayerPrefs.GetInt("bombTimerControl") > 0) {
			bombTimerControl = PlayerPrefs.GetInt("bombTimerControl");
			GameObject.Find("tglBombControl").GetComponent<Toggle>().isOn = true;
		}
		if(PlayerPrefs.GetInt("wallPassThrough") > 0) {
			wallPassThrough = PlayerPrefs.GetInt("wallPassThrough");
			GameObject.Find("tglWallPass").GetComponent<Toggle>().isOn = true;
		}
		if(PlayerPrefs.GetInt("bombPassThrough") > 0) {
			bombPassThrough = PlayerPrefs.GetInt("bombPassThrough");
			GameObject.Find("tglBombPass").GetComponent<Toggle>().isOn = true;
		}
		if(PlayerPrefs.GetInt("bombProof") > 0) {
			bombProof = PlayerPrefs.GetInt("bombProof");
			GameObject.Find("tglBombProof").GetComponent<Toggle>().isOn = true;
		}
		if(PlayerPrefs.GetInt("lifeCount") > 0) {
			lifeCount = PlayerPrefs.GetInt("lifeCount");
		}
	}
	
	/// <summary>
	/// Writes the stage, the lives and every upgrade under the same keys that loadData reads.
	/// </summary>
	public static void saveData() {
		PlayerPrefs.SetInt("stage", stage);
		PlayerPrefs.SetInt("bombRange", bombRange);
		PlayerPrefs.SetFloat("bombTimer", bombTimer);
		PlayerPrefs.SetInt("bombTimerControl", bombTimerControl);
		PlayerPrefs.SetInt("wallPassThrough", wallPassThrough);
		PlayerPrefs.SetInt("bombPassThrough", bombPassThrough);
		PlayerPrefs.SetInt("bombProof", bombProof);
		PlayerPrefs.SetInt("lifeCount", lifeCount);
	}

	/// <summary>
	/// Above 5, the stage drops to a multiple of 5, so 13 becomes 10 and 7 becomes 5; a stage of 5
	/// or less restarts at 1. Lives return to 3.
	/// </summary>
	public static void resetData() {
		if(stage > 5) {
			stage = stage/5 * 5;
		} else {
			stage = 1;
		}
		
		lifeCount = 3;
		saveData();
	}
	
	/// <summary>
	/// Runs once per loss, because isGameOver blocks repeats until FixedUpdate clears it three
	/// seconds later. Losing the last life resets progress and shows GAME OVER. Otherwise progress
	/// is saved, and only a time-up shows the panel, with its own text. Setting the pause flag
	/// stops the clock.
	/// </summary>
	public static void GameOver(bool timeup = false) {
		if(!isGameOver) {
			GameObject.Find ("MainAudio").SendMessage ("stop");
			lifeCount -= 1;
			if(lifeCount <= 0) {
				resetData();
				GameObject.Find ("txtGameOver").GetComponent<Text>().text = "GAME OVER";
				GameObject.Find("panelGameOver").GetComponent<Animator>().SetTrigger("gameOver");
			} else {
				saveData();
				if(timeup) {
					GameObject.Find ("txtGameOver").GetComponent<Text>().text = "OPPS!! TIME UP!!";
					GameObject.Find("panelGameOver").GetComponent<Animator>().SetTrigger("gameOver");
				}
			}
			GameObject.Find ("MainAudio").SendMessage ("playAudio", "gameover");
			resetGame = Time.time + 3;
			isGameOver = true; 
			isGamePaused = true;
		}
	}
	
	/// <summary>
	/// Enemy counts per kind for each stage; stage 10 and above, and any other value, use the last
	/// set. Stage 1 has 8 balloons and nothing else.
	/// </summary>
	void InitEnemiesArray() {
		if(stage == 1) {
			balloonLocations = new int[8];
			dungliLocations = new int[0];
			sherkhanLocations = new int[0];
			octopusLocations = new int[0];
			kabilaLocations = new int[0];
		} else if(stage == 2) {
			balloonLocations = new int[7];
			dungliLocations = new int[3];
			sherkhanLocations = new int[0];
			octopusLocations = new int[0];
			kabilaLocations = new int[0];
		} else if(stage == 3) {
			balloonLocations = new int[9];
			dungliLocations = new int[3];
			sherkhanLocations = new int[0];
			octopusLocations = new int[0];
			kabilaLocations = new int[0];
		} else if(stage == 4) {
			balloonLocations = new int[7];
			dungliLocations = new int[4];
			sherkhanLocations = new int[2];
			octopusLocations = new int[0];
			kabilaLocations = new int[0];
		} else if(stage == 5) {
			balloonLocations = new int[6];
			dungliLocations = new int[5];
			sherkhanLocations = new int[4];
			octopusLocations = new int[0];
			kabilaLocations = new int[0];
		} else if(stage == 6) {
			balloonLocations = new int[5];
			dungliLocations = new int[5];
			sherkhanLocations = new int[3];
			octopusLocations = new int[1];
			kabilaLocations = new int[0];
		} else if(stage == 7) {
			balloonLocations = new int[5];
			dungliLocations = new int[4];
			sherkhanLocations = new int[3];
			octopusLocations = new int[3];
			kabilaLocations = new int[0];
		} else if(stage == 8) {
			balloonLocations = new int[4];
			dungliLocations = new int[3];
			sherkhanLocations = new int[3];
			octopusLocations = new int[3];
			kabilaLocations = new int[2];
		} else if(stage == 9) {
			balloonLocations = new int[4];
			dungliLocations = new int[6];
			sherkhanLocations = new int[3];
			octopusLocations = new int[2];
			kabilaLocations = new int[3];
		} else {
			balloonLocations = new int[2];
			dungliLocations = new int[5];
			sherkhanLocations = new int[5];
			octopusLocations = new int[4];
			kabilaLocations = new int[4];
		}
	}
}
