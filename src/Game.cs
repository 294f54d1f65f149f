/*
 * Runs a 5x5 tap game on a grid of buttons framed by a row of column lamps and a column of row
 * lamps, all built by Awake. Each round, WaitNext picks one of two modes. ShowNextButton lights a
 * column lamp and a row lamp, and the player taps the grid button where they cross. ShowNextLampe
 * lights a button, and the player taps its column and row lamps. The canClick and canLightClick
 * flags gate input, and currentWait's timeout counts as a miss. OnGood and OnError update score,
 * level and lives, then schedule the next round on the music's beat through NextBeat and
 * NextChange. StartGame needs Awake to have filled the lamp and button lists, and it runs
 * PlayTutorial first while Tutorial is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

public class Game : MonoBehaviour
{
	public GameButton button;
	public Coord coord;
	public AudioClip okSound, nokSound, countDown, levelUp, startSound, lightOn, lightClick, buttonOn, buttonHide;


	/// <summary>
	/// Assigned in both the constructor and Awake.
	/// </summary>
	public static Game instance;
	/// <summary>
	/// While true, StartGame plays the tutorial instead of the countdown; PlayTutorial clears it
	/// and stores 0 under the "Tutorial" PlayerPrefs key.
	/// </summary>
	public static bool Tutorial = true;

	/// <summary>
	/// Round timer: its duration is set per round, onProgress drains timer1, and onElapsed routes a
	/// timeout to OnWaitElapsed as an error.
	/// </summary>
	public Extensions.Coroutines.Interpolation currentWait;
	/// <summary>
	/// True only while a lamp-pair round waits for a grid tap.
	/// </summary>
	public static bool canClick;
	/// <summary>
	/// True only while a single-button round waits for lamp taps; both flags are false between
	/// rounds, which turns a late timeout into a no-op.
	/// </summary>
	public static bool canLightClick;

	public Text scoreText1, levelText;

	private bool _showTimer;
	public bool ShowTimer
	{
		get { return _showTimer; }
		set { _showTimer = value; timer1.gameObject.SetActive(value); }
	}

	public Timer timer1;

	private int _score;
	public int Score
	{
		get { return _score; }
		set { _score = value; scoreText1.text = Languages.Get("text_score") + ": " + _score; }
	}


	private int _errors;
	public int Errors
	{
		get { return _errors; }
		// Each life icon hides at its own count: lifes[2] at 1 error, lifes[1] at 2, lifes[0] at
		// 3, so Errors = 1 leaves two icons; needs at least three entries.
		set
		{
			_errors = value;
			lifes[0].SetActive(_errors < 3);
			lifes[1].SetActive(_errors < 2);
			lifes[2].SetActive(_errors < 1);
		}
	}
	private int _sx = -1;
	public int SelectedX
	{
		get { return _sx; }
		// The old lamp is set back to Normal before the new one is highlighted; -1 means nothing
		// is selected, so assigning -1 only clears.
		set
		{
			if (_sx >= 0) lampesX[_sx].SetState(LightState.Normal);
			_sx = value;
			if (_sx >= 0) lampesX[_sx].SetState(LightState.Highlighted);
		}
	}

	private int _sy = -1;
	public int SelectedY
	{
		get { return _sy; }
		set
		{
			if (_sy >= 0) lampesY[_sy].SetState(LightState.Normal);
			_sy = value;
			if (_sy >= 0) lampesY[_sy].SetState(LightState.Highlighted);
		}
	}

	/// <summary>
	/// Playing field size; Awake adds one extra row and column for the lamps.
	/// </summary>
	Vector2 gameSize = new Vector2(5, 5);
	public List<GameButton> buttons = new List<GameButton>();
	public List<Coord> lampesX = new List<Coord>();
	public List<Coord> lampesY = new List<Coord>();

	/// <summary>
	/// Target cell of the current round, compared by Vector2 equality against button IDs and lamp
	/// selections.
	/// </summary>
	public Vector2 currendID = new Vector2(-1, -1);

	public AudioManager.Sound gameMusic;

	public AudioClip[] musicClips;

	public static int Level;

	public bool Hidden;

	public GameObject[] lifes;

	/// <summary>
	/// Base round time in seconds, shrunk at each level-up; lamp rounds get 1.5 times this.
	/// </summary>
	private float wait = 3f;

	/// <summary>
	/// -1 outside the tutorial; PlayTutorial sets 1, and the click handlers step it 1→2→3→4 when
	/// the expected target is tapped.
	/// </summary>
	public int tutorial = -1;

	public RectTransform lifePointer;

	public Game()
	{
		instance = this;
	}

	private void Awake()
	{
		AudioListener.pause = false;

		instance = this;
		currentWait = new Extensions.Coroutines.Interpolation(1.0f, 0.0f, 1.0f, false);
		// Listeners are registered once here, so currentWait is only restarted later, never
		// rebuilt.
		currentWait.onElapsed.AddEventListener(OnWaitElapsed);
		currentWait.onProgress.AddEventListener(OnWaitRun);

		// The templates stay inactive; only clones appear.
		button.gameObject.SetActive(false);
		coord.gameObject.SetActive(false);

		// Builds six rows of six cells, each row a HorizontalLayoutGroup child of this transform.
		for (int y = 0; y < gameSize.y + 1; y++)
		{
			GameObject go = new GameObject("Group: " + y);
			HorizontalLayoutGroup group = go.AddComponent<HorizontalLayoutGroup>();
			group.childForceExpandWidth = true;
			group.childForceExpandHeight = true;
			go.transform.SetParent(transform, false);
			for (int x = 0; x < gameSize.x + 1; x++)
			{
				// The top row holds column lamps rotated 90°; its corner cell is made transparent
				// and kept out of the lists, so lamp IDs run 0..4.
				if (y == 0)
				{
					GameObject c = Instantiate(coord.gameObject);
					c.transform.SetParent(go.transform, false);
					c.transform.rotation = Quaternion.Euler(0, 0, 90);
					
					c.SetActive(true);
					if (x != 0)
					{
						Coord _c = c.GetComponent<Coord>();
						_c.ID = x - 1;
						_c.axis = LightAxis.X;
						lampesX.Add(_c);
					}
					else c.GetComponentInChildren<Image>().color = Color.clear;
				}
				else if (x == 0)
				{
					GameObject c = Instantiate(coord.gameObject);
					c.transform.SetParent(go.transform, false);
					c.SetActive(true);
					Coord _c = c.GetComponent<Coord>();
					_c.ID = y - 1;
					_c.axis = LightAxis.Y;
					lampesY.Add(_c);
				}
				else
				{
					GameObject bGO = Instantiate(button.gameObject);
					bGO.transform.SetParent(go.transform, false);
					bGO.SetActive(true);
					GameButton b = bGO.GetComponent<GameButton>();
					// Buttons are added row by row, so index = (y-1)*5 + (x-1): buttons[13] has ID
					// (3,2) and buttons[18] has ID (3,3), which the tutorial relies on.
					b.ID = new Vector2(x - 1, y - 1);
					buttons.Add(b);
				}
				
			}
		}
	}

	public bool Rotate;

	/// <summary>
	/// When set, Update moves to the next music clip once playback time falls below its previous
	/// sample, that is, when the looping clip restarts.
	/// </summary>
	public bool NextClip;
	float lastTime;

	int currentMusicIndex;

	float bpm = 64.50f;
	private void Update()
	{
		if (gameMusic != null && NextClip)
		{
			if (gameMusic.audioSource.time < lastTime)
			{
				currentMusicIndex++;
				gameMusic.SetClip(musicClips[currentMusicIndex]);
				NextClip = false;
			}
			lastTime = gameMusic.audioSource.time;
		}

		// rot.z advances rotationSpeed degrees per second and wraps into 0..360, and the else
		// branch handles a negative speed; PingPong(rot.z/45, 1) is 0 at 0° and 90° and 1 at 45°,
		// driving scale between 1 and 0.7.
		if (Rotate)
		{
			rot.z += Time.deltaTime * rotationSpeed;
			if (rot.z >= 360)
			{
				rot.z -= 360;
			}
			else if (rot.z <= 0)
			{
				rot.z = 360 + rot.z;
			}
			var yoyo = Mathf.PingPong(rot.z / 45, 1);
			transform.rotation = Quaternion.Euler(rot);
			transform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(0.7f, 0.7f, 1), Coroutines.Interpolation.MakeSlower(yoyo, 1f));
		}
	}

	/// <summary>
	/// The callback runs at once if ads were removed or there is no internet; otherwise the player
	/// chooses to buy, which runs the callback on success and asks again on failure, or to watch a
	/// skippable ad that ends in the callback.
	/// </summary>
	void ShowAds(System.Action _callBack)
	{
		if (Purchaser.IsPurchased("noads"))
		{
			_callBack?.Invoke();
			return;
		}
		NetRequest.CheckInternet((bool _isAvaliable)=>
		{
			if (_isAvaliable)
				MessageScreen.ShowCustom(Languages.Get("text_ask_noads"), (MessageCustomResult res) =>
				{
					if (res == MessageCustomResult.Button1)
					{
						Menu.instance.BuyNoAds((PurchaseResult pres) =>
						{
							if (pres.isSuccess)
							{
								_callBack?.Invoke();
							}
							else ShowAds(_callBack);
						});

					}
					else
					{
						AdsManager.loadingTitle = Languages.Get("text_wait");
						AdsManager.Show(_callBack, AdsType.Skipable);
					}
				}, Languages.Get("text_remove_ads"), Languages.Get("text_show_ads"));
			else _callBack?.Invoke();
		});
	}

	/// <summary>
	/// Resets per-game state to level 1 values; Errors = 0 shows all three life icons again.
	/// </summary>
	void OnShow()
	{
		Score = 0;
		Errors = 0;
		wait = 3f;
		Level = 1;
		transform.rotation = Quaternion.Euler(0, 0, 0);
		transform.localScale = new Vector3(1, 1, 1);
		rot = new Vector3(0, 0, 0);

		rotationSpeed = 10;
		levelText.color = new Color(0, 0, 0, 0);
		Hidden = false;
		Rotate = false;
		ShowTimer = false;
		foreach(GameButton b in buttons)
		{
			b.SetState(LightState.Normal);
		}
	}

	/// <summary>
	/// Returns _min plus the time to the next beat after now+_min, at 60/64.5 ≈ 0.930 s per beat;
	/// e.g. time 2.0, _min 1: 3.0 % 0.930 ≈ 0.209, r ≈ 0.721, result ≈ 1.721. Gaps within 0.05 s of
	/// a boundary snap to 0.
	/// </summary>
	public float NextBeat(float _min)
	{
		if (gameMusic == null) return 0;
		float beat = (60 / bpm);
		float r = beat - ((gameMusic.audioSource.time + _min) % beat);
		
		if (r > beat-0.05f || r < 0.05f) r = 0;
		return r + _min;
	}

	/// <summary>
	/// Same as NextBeat but aligned to a four-beat bar of about 3.72 s.
	/// </summary>
	public float NextChange(float _min)
	{
		if (gameMusic == null) return 0;
		float beat = (60 / bpm) * 4;
		float r = beat - ((gameMusic.audioSource.time + _min) % beat);
		if (r > beat - 0.05f || r < 0.05f) r = 0;
		return r + _min;
	}

	/// <summary>
	/// Creates the looping music on first use or rewinds it to the first clip; the tutorial path
	/// ends by calling StartGame again with Tutorial cleared.
	/// </summary>
	[ContextMenu("Start")]
	public void StartGame()
	{
		if(gameMusic == null)
			gameMusic = AudioManager.Play(musicClips[0], null, 1f, 1f, AudioManager.instance.GetGroup("Music"), true, true);
		else gameMusic.SetClip(musicClips[0]);
		currentMusicIndex = 0;
		gameMusic.Volume = 1;
		if (!Tutorial)
		{
			string msg = Languages.GetRandom("msg_start_");
			levelText.text = Languages.Get("text_level") + " 1" + "\n" + "\n" + msg;
			levelText.color = new Color(1, 1, 1, 1);
			HideLevelText(1, 1);
			Coroutines.CallTimeDelay(NextBeat(1), ()=> { CountDown(); });
		}
		else
			Coroutines.CallTimeDelay(1, () =>
			{
				StartCoroutine(PlayTutorial());
			});
	}
	float rotationSpeed = 10;
	Vector3 rot;

	public IEnumerator PlayTutorial()
	{
		// Step 1 lights column lamp 3 and row lamp 2 and points at buttons[13] (ID (3,2));
		// OnButtonClick advances the step.
		lampesX[3].SetState(LightState.Highlighted);
		lampesY[2].SetState(LightState.Highlighted);
		Arrow.instance.Show(buttons[13].GetComponent<RectTransform>(), Languages.Get("tut_tap1"), 0.1f, MessageAnchor.Top);
		tutorial = 1;
		yield return new WaitWhile(() => tutorial == 1);
		Arrow.instance.Hide();
		levelText.text = Languages.Get("text_good");
		HideLevelText(1);
		lampesX[3].SetState(LightState.Normal);
		lampesY[2].SetState(LightState.Normal);

		yield return new WaitForSecondsRealtime(1);
		// Steps 2 and 3 light button (3,3), then ask for row lamp 3 and column lamp 3 in turn,
		// matching OnLightClick's checks.
		buttons[18].SetState(LightState.Highlighted);
		Arrow.instance.Show(lampesY[3].GetComponent<RectTransform>(), Languages.Get("tut_tap2"), 0.1f, MessageAnchor.Right);

		yield return new WaitWhile(() => tutorial == 2);

		lampesY[3].SetState(LightState.Highlighted);
		Arrow.instance.Hide();
		levelText.text = Languages.Get("text_good");
		HideLevelText(1);

		yield return new WaitForSecondsRealtime(0.5f);

		Arrow.instance.Show(lampesX[3].GetComponent<RectTransform>(), Languages.Get("tut_tap3"), 0.1f, MessageAnchor.Bottom);
		yield return new WaitWhile(() => tutorial == 3);

		Arrow.instance.Hide();

		lampesX[3].SetState(LightState.Highlighted);
		HideLevelText(1);

		yield return new WaitForSecondsRealtime(1);
		lampesX[3].SetState(LightState.Normal);
		lampesY[3].SetState(LightState.Normal);
		buttons[18].SetState(LightState.Normal);

		yield return new WaitForSecondsRealtime(1);
		Arrow.instance.Show(timer1.transform.GetChild(0).GetComponent<RectTransform>(), Languages.Get("tut_time"), 0.33f, MessageAnchor.Top, false);
		ShowTimer = true;
		timer1.Value = 1;
		yield return new WaitForSecondsRealtime(1);
		
		// Drains the demo timer from 1 to 0 over 4 s of unscaled time, advancing at most 0.05 s
		// per frame.
		for(float i = 0; i < 4; i += Mathf.Min(Time.unscaledDeltaTime, 0.05f))
		{
			yield return new WaitForEndOfFrame();
			timer1.Value = 1 - (i / 4);
		}
		yield return new WaitForSecondsRealtime(1);
		ShowTimer = false;
		yield return new WaitForSecondsRealtime(0.2f);
		ShowTimer = true;
		yield return new WaitForSecondsRealtime(0.2f);
		ShowTimer = false;
		yield return new WaitForSecondsRealtime(0.2f);
		ShowTimer = true;
		yield return new WaitForSecondsRealtime(0.2f);
		ShowTimer = false;
		yield return new WaitForSecondsRealtime(0.2f);

		Arrow.instance.Hide();
		Arrow.instance.Show(lifePointer, Languages.Get("tut_life"), 0.8f, MessageAnchor.Bottom);

		yield return new WaitForSecondsRealtime(7f);
		Arrow.instance.Hide();
		yield return new WaitForSecondsRealtime(1f);


		levelText.text = Languages.Get("text_let_start");
		levelText.color = Color.white;
		// Fades the text one second before the next bar and waits for that bar, so the real game
		// starts on a four-beat boundary; a delay of 0 or less fades at once.
		HideLevelText(1, NextChange(1) - 1);

		yield return new WaitForSecondsRealtime(NextChange(1));

		Tutorial = false;
		PlayerPrefs.SetInt("Tutorial", 0);
		PlayerPrefs.Save();
		
		StartGame();
	}

	/// <summary>
	/// Shows 3, 2, 1, Go one second apart while lamps light from both ends inward (0 and last, then
	/// 1 and Count-2, then 2 and Count-3, which with five lamps is the middle lamp twice); Go
	/// resets the lamps and schedules the first round.
	/// </summary>
	void CountDown()
	{
		AudioManager.Play(countDown);
		ColorMask.Set(new Color(1, 0, 0, 1));
		ColorMask.Set(false, 0.5f);

		lampesX[0].SetState(LightState.Highlighted);
		lampesX[lampesX.Count - 1].SetState(LightState.Highlighted);

		lampesY[0].SetState(LightState.Highlighted);
		lampesY[lampesY.Count - 1].SetState(LightState.Highlighted);

		levelText.text = "3";
		HideLevelText(1);
		Coroutines.CallTimeDelay(1, () =>
		{
			levelText.text = "2";
			HideLevelText(1);
			AudioManager.Play(countDown);
			ColorMask.Set(new Color(0, 0, 1, 1));
			ColorMask.Set(false, 0.5f);

			lampesX[1].SetState(LightState.Highlighted);
			lampesX[lampesX.Count - 2].SetState(LightState.Highlighted);

			lampesY[1].SetState(LightState.Highlighted);
			lampesY[lampesY.Count - 2].SetState(LightState.Highlighted);
		});
		Coroutines.CallTimeDelay(2, () =>
		{
			levelText.text = "1";
			HideLevelText(1);
			AudioManager.Play(countDown);
			ColorMask.Set(new Color(0, 1, 0, 0.75f));
			ColorMask.Set(false, 0.5f);

			lampesX[2].SetState(LightState.Highlighted);
			lampesX[lampesX.Count - 3].SetState(LightState.Highlighted);

			lampesY[2].SetState(LightState.Highlighted);
			lampesY[lampesY.Count - 3].SetState(LightState.Highlighted);

		});
		Coroutines.CallTimeDelay(3, () =>
		{
			levelText.text = Languages.Get("text_go");
			HideLevelText(1);
			AudioManager.Play(lightClick);
			ColorMask.Set(new Color(1, 1, 1, 0.5f));
			ColorMask.Set(false, 0.5f);
			AudioManager.Play(levelUp);
			SetLights(LightState.Normal);
			WaitNext(1);
			
		});
	}

	/// <summary>
	/// Waits a second, runs the ad flow, then fades the music and opens FinishMenu.
	/// </summary>
	void Finish()
	{
		Coroutines.CallTimeDelay(1, () =>
		{
			ShowAds(() =>
			{
				gameMusic.MixDown(this, 0.5f);
				Menu.ChangeMenu("FinishMenu");
			});
		});
		
	}

	/// <summary>
	/// Fires 0.3 s before the beat to flicker hidden buttons, then starts the round on the beat;
	/// levels 1, 4, 7, 10 force a lamp-pair round, 2, 5, 8, 11 a single-button round, and otherwise
	/// Random.Range(0,100) &gt; 50 gives a lamp-pair round for 49 of 100 values.
	/// </summary>
	void WaitNext(float _wait)
	{
		Coroutines.CallTimeDelay(NextBeat(_wait)-0.3f, () =>
		{
			if (Hidden)
				HideButtons();
			Coroutines.CallTimeDelay(0.3f, () =>
			{
				Rotate = Level >= 7;
				if (Level == 1 || Level == 4 || Level == 7 || Level == 10)
					ShowNextButton();
				else if (Level == 2 || Level == 5 || Level == 8 || Level == 11)
					ShowNextLampe();
				else if (Random.Range(0, 100) > 50) ShowNextButton();
				else ShowNextLampe();
			});


		}, true, this);
	}

	public void ShowNextButton()
	{
		AudioManager.Play(lightOn);
		int randomX = Random.Range(0, (int)gameSize.x);
		int randomY = Random.Range(0, (int)gameSize.y);
		currendID = new Vector2(randomX, randomY);


		// The target lamp flashes Selected and turns Highlighted 0.1 s later; every other lamp
		// goes back to Normal.
		for (int x = 0; x < lampesX.Count; x++)
		{
			if (x == randomX)
			{
				Coord light = lampesX[x];
				light.SetState(LightState.Selected);
				Coroutines.CallTimeDelay(0.1f, () => { light.SetState(LightState.Highlighted); });
			}
			else lampesX[x].SetState(LightState.Normal);
		}
		for (int y = 0; y < lampesY.Count; y++)
		{
			if(y == randomY)
			{
				Coord light = lampesY[y];
				light.SetState(LightState.Selected);
				Coroutines.CallTimeDelay(0.1f, () => { light.SetState(LightState.Highlighted); });
			}
			else lampesY[y].SetState(LightState.Normal);
		}
		canClick = true;
		canLightClick = false;
		SelectedX = -1;
		SelectedY = -1;
		ShowTimer = true;
		currentWait.Stop();
		currentWait.duration = wait;
		// Stop before Start restarts the timer from zero with the new duration.
		currentWait.Start();
	}

	public void ShowNextLampe()
	{
		AudioManager.Play(buttonOn);
		int randomX = Random.Range(0, (int)gameSize.x);
		int randomY = Random.Range(0, (int)gameSize.y);
		currendID = new Vector2(randomX, randomY);

		foreach(GameButton b in buttons)
		{
			if(b.ID == currendID)
			{
				Coroutines.CallTimeDelay(0.1f, () => { b.SetState(LightState.Highlighted); });
				b.SetState(LightState.Selected);
				break;
			}
		}
		canClick = false;
		canLightClick = true;
		SelectedX = -1;
		SelectedY = -1;
		ShowTimer = true;
		currentWait.Stop();
		// E.g. a base wait of 3 s gives 4.5 s here.
		currentWait.duration = wait * 1.5f;
		currentWait.Start();
	}

	/// <summary>
	/// Flickers buttons Hidden→Selected→Hidden over 0.2 s, leaving the target alone while a
	/// single-button round is active.
	/// </summary>
	public void HideButtons()
	{
		AudioManager.Play(buttonHide);
		foreach(GameButton b in buttons)
		{
			if (canLightClick && currendID == b.ID) continue;
			b.SetState(LightState.Hidden);
		}
		Coroutines.CallTimeDelay(0.1f, () =>
		{
			foreach (GameButton b in buttons)
			{
				if (canLightClick && currendID == b.ID) continue;
				b.SetState(LightState.Selected);
			}
		});
		Coroutines.CallTimeDelay(0.2f, () =>
		{
			foreach (GameButton b in buttons)
			{
				if (canLightClick && currendID == b.ID) continue;
				b.SetState(LightState.Hidden);
			}
		});
	}

	private void OnWaitElapsed(Coroutines.Interpolation inter)
	{
		// The round was already answered, so a late timeout is ignored.
		if (!canClick && !canLightClick) return;
		foreach (GameButton b in buttons)
		{
			b.SetState(LightState.Normal);
		}
		canClick = false;
		canLightClick = false;
		SelectedX = -1;
		SelectedY = -1;
		OnError();
	}

	private void OnWaitRun(Coroutines.Interpolation inter)
	{
		// Shows the remaining fraction: 1 at the start of the round, 0 at timeout.
		timer1.Value = 1-inter.Linear;
	}
	
	public void SetLights(LightState _state)
	{
		for (int x = 0; x < lampesX.Count; x++)
		{
			lampesX[x].SetState(_state);
		}
		for (int y = 0; y < lampesY.Count; y++)
		{
			lampesY[y].SetState(_state);
		}
	}

	public Coroutines.Interpolation hideTextAnim;

	/// <summary>
	/// A positive delay reschedules the call; otherwise it fades now through one lazily created,
	/// shared interpolation, so a new fade restarts any running one.
	/// </summary>
	public void HideLevelText(float _duration, float _delay= -1)
	{
		if (_delay > 0)
		{
			Coroutines.CallTimeDelay(_delay, () => { HideLevelText(_duration); });
			
			
			return;
		}

		if (hideTextAnim == null)
		{
			hideTextAnim = new Coroutines.Interpolation(1.0f, 0, 1, false);
			hideTextAnim.onProgress.AddEventListener((Coroutines.Interpolation s) => { levelText.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0), s.Faster); });
		}
		

		hideTextAnim.duration = _duration;
		
		hideTextAnim.Start();
	}

	/// <summary>
	/// Lamps flash Error/Normal twice over 0.6 s; the third error shows game over and calls Finish
	/// after 1 s, otherwise the next round is scheduled.
	/// </summary>
	public void OnError()
	{
		Errors++;
		
		AudioManager.Play(nokSound);
		ColorMask.Set(new Color(1, 0, 0));
		ColorMask.Set(false, 0.5f);
		SetLights(LightState.Error);
		Coroutines.CallTimeDelay(0.2f, () => { SetLights(LightState.Normal); });
		Coroutines.CallTimeDelay(0.4f, () => { SetLights(LightState.Error); });
		Coroutines.CallTimeDelay(0.6f, () => { SetLights(LightState.Normal); });
		if (Errors>=3)
		{
			levelText.text = Languages.Get("text_game_over");
			levelText.color = new Color(1, 1, 1, 1);
			Coroutines.CallTimeDelay(0.5f, () => { HideLevelText(1f); });
			Coroutines.CallTimeDelay(1, () =>
			{
				Finish();
			});
		}
		else
			WaitNext(1.25f);
	}

	public void OnGood()
	{
		Score++;
		int _level = Level;
		bool isNext = true;
		// Every listed case is a multiple of 5 and the last branch catches the rest, so the level
		// rises at each score divisible by 5.
		if (_score == 5) _level++;
		else if (_score == 10) _level++;
		else if (_score == 15) _level++;
		else if (_score == 20) _level++;
		else if (_score == 25) _level++;
		else if (_score == 30) _level++;
		else if (_score == 35) _level++;
		else if (_score == 40) _level++;
		else if (_score == 45) _level++;
		else if (_score == 50) _level++;
		else if (_score == 55) _level++;
		else if (_score == 60) _level++;
		else if (_score % 5 == 0) _level++;
		else isNext = false;

		if (isNext)
		{
			AudioManager.Play(levelUp);
			ColorMask.Set(new Color(0, 0, 1, 1));
			ColorMask.Set(false, 2);
			SetLights(LightState.Highlighted);

			string msg = Languages.GetRandom("msg_good_");
			if (_level == 4)
				msg = Languages.GetRandom("msg_hide_");
			else if (_level == 7)
				msg = Languages.GetRandom("msg_rotate_");
			else if (_level == 10)
				msg = Languages.GetRandom("msg_rothide_");
			else if (_level >= 15 && Random.Range(0, 100f) < 50)
				msg = Languages.GetRandom("msg_end_");

			// Shows Level+1 because Level itself is updated only later.
			levelText.text = Languages.Get("text_level") + " " + (Level+1) + "\n" + "\n" + msg;
			levelText.color = new Color(1, 1, 1, 1);
			// The clip change and the next round fall on the bar boundary at least 1.5 s ahead;
			// the new level applies 1 s earlier, so WaitNext's hide and rotate checks see it.
			float nextC = NextChange(1.5f);
			WaitNext(nextC);
			Coroutines.CallTimeDelay(nextC, SetNextClip);
			Coroutines.CallTimeDelay(nextC-1, () => {
				Level = _level;
				
				// && binds tighter than ||, so buttons hide on levels 4–6 and from 10 up.
				Hidden = Level > 3 && Level < 7 || Level > 9;
				// Above 13: speed ×1.35, wait ×0.85; 8–13: speed ×1.1, wait ×0.95; else wait
				// ×0.95, e.g. 3 s → 2.85 s.
				if (Level > 13)
				{
					rotationSpeed *= 1.35f;
					wait *= 0.85f;
				}
				else if (Level > 7)
				{
					rotationSpeed *= 1.1f;
					wait *= 0.95f;
				}
				else
				{
					wait *= 0.95f;
				}
				
				HideLevelText(1);

			});
		}
		else
		{
			ColorMask.Set(new Color(0, 1, 0, 0.5f));
			ColorMask.Set(false, 0.5f);
			SetLights(LightState.Highlighted);
			WaitNext(1.25f);
		}

		// Reads the pre-update Level, so from level 13 every correct answer reverses the rotation
		// direction.
		if (Level >= 13) rotationSpeed *= -1;

		AudioManager.Play(okSound);
		Coroutines.CallTimeDelay(0.2f, () => { SetLights(LightState.Normal); });
		Coroutines.CallTimeDelay(0.4f, () => { SetLights(LightState.Highlighted); });
		Coroutines.CallTimeDelay(0.6f, () => { SetLights(LightState.Normal); });
	}

	void SetNextClip()
	{
		// Stays on the last clip once all clips have played.
		if (currentMusicIndex + 1 < musicClips.Length)
		{
			currentMusicIndex++;
			gameMusic.SetClip(musicClips[currentMusicIndex]);
		}
	}

	
	public void OnButtonClick(Vector2 _id)
	{
		// The tutorial step advances on button (3,2) regardless of canClick.
		if (tutorial == 1 && _id == new Vector2(3, 2)) tutorial++;
		if (canClick)
		{

			// Buttons are reset and input closed before judging, so a second tap can't score
			// twice.
			foreach (GameButton b in buttons)
			{
				b.SetState(LightState.Normal);
			}
			canClick = false;
			ShowTimer = false;
			currentWait.Stop();
			if (_id == currendID)
			{
				OnGood();

			}
			else
			{
				OnError();
			}

		}
	}

	public void OnLightClick(int _index, LightAxis _axis)
	{
		// Tutorial steps 2 and 3 expect row lamp 3, then column lamp 3.
		if (tutorial == 2 && _index == 3 && _axis == LightAxis.Y) tutorial++;
		else if (tutorial == 3 && _index == 3 && _axis == LightAxis.X) tutorial++;
		if (canLightClick)
		{
			AudioManager.Play(lightClick);
			if (_axis == LightAxis.X)
				SelectedX = _index;
			else
				SelectedY = _index;
			// Only judges once both a column and a row are picked; the pair is copied into id
			// before the selections reset to -1.
			if(SelectedX >= 0 && SelectedY >= 0)
			{
				foreach (GameButton b in buttons)
				{
					b.SetState(LightState.Normal);
				}
				canLightClick = false;
				ShowTimer = false;
				currentWait.Stop();
				Vector2 id = new Vector2(SelectedX, SelectedY);
				SelectedX = -1;
				SelectedY = -1;
				foreach (GameButton b in buttons)
				{
					if (b.ID == id)
					{
						GameButton.Animate(b);
						break;
					}
				}
				if (id == currendID)
				{
					OnGood();
				}
				else
				{
					OnError();
				}
			}
			
		}
	}

}
