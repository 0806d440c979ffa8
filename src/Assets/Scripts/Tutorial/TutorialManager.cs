/*
 * Runs a rhythm-game tutorial scene: it scales the HUD to the screen, animates beat-timed notes,
 * turns the block set in response to taps and drags, and drives the fever, game-clear and result
 * screens. Input in Update hands block taps to the tutorial block manager, which calls back into
 * ComboEffect, FeverAdd, FeverCheck and ChangeBanBlock. Reaching the fever threshold runs FeverOn,
 * and when FeverOn ends it always starts GameClear. GameClear ends in either the clear popup or
 * Result, and both lead back to the lobby through GoToHomeCoroutine. The flags musicEnd, gameOver,
 * clearComplete and resultComplete gate which input Update and the buttons accept at each stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Scene controller for the tutorial. Other tutorial scripts reach it through the singleton and
/// read or write its public fields, such as score, feverCombo and banBlock.
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
	#region 참조 변수
	private Manager _manager;
	private ItemManager _itemManager;
	private TutorialBlockManager _tutorialBlockManager;
	private TutorialSoundManager _tutorialSoundManager;
	#endregion

	#region 공개 변수
	/// <summary>
	/// Cosines of the camera's yaw and pitch. They are computed once in Start and read by other
	/// scripts.
	/// </summary>
	[System.NonSerialized] public ObscuredFloat cosX;
	[System.NonSerialized] public ObscuredFloat cosZ;
	#endregion
	
	#region 스테이지 클리어
	public CanvasGroup gameClearPopup;
	public Transform gameClearPanel;
	public CanvasGroup clearNextTextGroup;
	public Image clearNextStageImage;
	public Text clearNextStageName;
	public Image clearNextItemImage;
	public Text clearNextItemName;
	#endregion
	
	#region 결과 팝업
	public CanvasGroup resultPopup;
	public Transform resultPanel;
	public Text resultMaxComboText;
	int resultMaxComboTextFontSize;
	public Text resultScoreText;
	int resultScoreTextFontSize;
	public Text resultCoinText;
	int resultCoinTextFontSize;
	#endregion
	
	#region 이펙트 UI
	public Text scoreText;
	int scoreTextFontSize;
	public Image _fever;
	public Transform[] _feverBackground;
	public Transform _feverGaugeTransform;
	public Image[] _feverGauge;
	public Text _feverSizeRed;
	public Text _feverSizeYellow;
	public Image _combo;
	public Text _comboSizeRed;
	public Text _comboSizeYellow;
	public Text _missSizeRed;
	public Text _missSizeWhite;
	public Image[] notePoint;
	Vector3[] notePosition = new Vector3[2];
	public Image[] movingNote;
	public Image[] blockImage;
	public Image[] banImage;
	public Image[] warning;
	public Sprite[] warningSprite = new Sprite[4];
	public Text scorePlusRateText;
	int scorePlusRateTextFontSize;
	public Text coinPlusRateText;
	int coinPlusRateTextFontSize;
	public Text tutorialTextUI;
	[System.NonSerialized] public int tutorialTextUIFontSize;
	#endregion
	
	#region 이펙트 파티클
	public ParticleSystem[] floorParicle;
	#endregion
	
	#region 비공개 변수
	private Ray ray;
	private RaycastHit hit;
	private ObscuredFloat playTime = 0;
	/// <summary>
	/// Seconds per beat. Start replaces this initializer with 60 / BPM, and every note, pulse and
	/// fever timing is derived from it.
	/// </summary>
	[System.NonSerialized] public ObscuredFloat beat = 0.46875f;
	/// <summary>
	/// Fraction of a beat that a note stays visible at the centre before ArriveNote hides it. It is
	/// set to 0.4 beat in Start.
	/// </summary>
	ObscuredFloat beatDelay;
	[System.NonSerialized] public ObscuredFloat startDelay = 4.6875f;
	[System.NonSerialized] public ObscuredFloat banScoreRate = 1;
	/// <summary>
	/// Index 0 is the neutral rate. Indexes 1 to 4 belong to banned Y, R, G and B in that order, as
	/// picked in ChangeBanBlock.
	/// </summary>
	readonly ObscuredFloat[] banScoreRates = { 1f, 1.1f, 1.3f, 1.5f, 1.7f };
	[System.NonSerialized] public ObscuredFloat banCoinPlusRate = 1;
	readonly ObscuredFloat[] banCoinPlusRates = { 1f, 1.1f, 1.3f, 1.5f, 1.7f };
	/// <summary>
	/// Number of entries in the fever combo list that FeverCheck needs before fever starts.
	/// </summary>
	[System.NonSerialized] public ObscuredInt feverCount = 10;
	ObscuredFloat feverBaseTime = 5;
	[System.NonSerialized] public ObscuredFloat feverTime = 0;
	[System.NonSerialized] public Block banBlock;
	[System.NonSerialized] public ObscuredBool feverMode = false;
	[System.NonSerialized] public ObscuredInt feverCombo = 0;
	[System.NonSerialized] public ObscuredInt maxCombo = 0;
	DG.Tweening.Tweener comboTween;
	/// <summary>
	/// resultCombo, resultScore and resultCoin are the counters shown on the result screen. Tweens
	/// drive each one from its current value up to maxCombo, score or rewardCoin.
	/// </summary>
	int resultCombo = 0;
	DG.Tweening.Tweener scoreTween;
	int resultScore = 0;
	DG.Tweening.Tweener coinTween;
	int resultCoin = 0;
	[System.NonSerialized] public ObscuredInt score = 0;
	[System.NonSerialized] public ObscuredInt rewardCoin = 0;
	[System.NonSerialized] public ObscuredBool musicEnd = false;
	[System.NonSerialized] public ObscuredBool gameOver = false;
	/// <summary>
	/// clearComplete becomes true only at the end of GameClear, and the clear popup ignores Escape
	/// and the next button until then. resultComplete marks that the result count-up has finished
	/// or been skipped.
	/// </summary>
	ObscuredBool clearComplete = false;
	ObscuredBool resultComplete = false;
	/// <summary>
	/// True while a press that began on empty space is held. This keeps drag rotation active until
	/// the button is released.
	/// </summary>
	bool emptyClick = false;
	Vector3 prevClickPos;
	Vector3 curClickPos;
	float distanceX;
	float distanceY;
	#endregion

	void Awake()
	{
		// Manager and ItemManager are added to this object if they don't exist yet, so the scene
		// also works when it is started directly. Start and later code assume both are present.
		if(Singleton<Manager>.Instance == null) gameObject.AddComponent<Manager>();
		if(Singleton<ItemManager>.Instance == null) gameObject.AddComponent<ItemManager>();
		_manager = Singleton<Manager>.Instance;
		_itemManager = Singleton<ItemManager>.Instance;
	}

	void Start()
	{
		//변수 초기화_할당
		_tutorialBlockManager = Singleton<TutorialBlockManager>.Instance;
		_tutorialSoundManager = Singleton<TutorialSoundManager>.Instance;
		// Converts the camera's Euler angles from degrees to radians before taking the cosine.
		cosX = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.y);
		cosZ = Mathf.Cos(Mathf.Deg2Rad * Camera.main.transform.eulerAngles.x);
		// Each HUD element has its position and scale multiplied by screenRate. For example, at
		// screenRate 2 an element at local (100, 50) moves to (200, 100) and doubles in size.
		notePoint[0].transform.localPosition *= _manager.screenRate;
		notePoint[0].transform.localScale *= _manager.screenRate;
		notePoint[1].transform.localPosition *= _manager.screenRate;
		notePoint[1].transform.localScale *= _manager.screenRate;
		for(int i = 0; i < movingNote.Length; i++)
		{
			movingNote[i].transform.localPosition *= _manager.screenRate;
			movingNote[i].transform.localScale *= _manager.screenRate;
		}
		// Start positions are captured after scaling, so ArriveNote resets the notes to their
		// scaled starting points.
		notePosition[0] = movingNote[0].transform.localPosition;
		notePosition[1] = movingNote[1].transform.localPosition;
		_combo.transform.localPosition *= _manager.screenRate;
		_combo.transform.localScale *= _manager.screenRate;
		_comboSizeRed.transform.localPosition *= _manager.screenRate;
		_comboSizeRed.transform.localScale *= _manager.screenRate;
		_fever.transform.localPosition *= _manager.screenRate;
		_fever.transform.localScale *= _manager.screenRate;
		_feverSizeRed.transform.localPosition *= _manager.screenRate;
		_feverSizeRed.transform.localScale *= _manager.screenRate;
		_missSizeRed.transform.localPosition *= _manager.screenRate;
		_missSizeRed.transform.localScale *= _manager.screenRate;
		tutorialTextUI.transform.localPosition *= _manager.screenRate;
		tutorialTextUI.transform.localScale *= _manager.screenRate;
		_feverGaugeTransform.localPosition *= _manager.screenRate;
		_feverGaugeTransform.localScale *= _manager.screenRate;
		gameClearPanel.localScale *= _manager.screenRate;
		resultPanel.localScale *= _manager.screenRate;

		//폰트 사이즈 저장
		scoreTextFontSize = scoreText.fontSize;
		scorePlusRateTextFontSize = scorePlusRateText.fontSize;
		coinPlusRateTextFontSize = coinPlusRateText.fontSize;
		tutorialTextUIFontSize = tutorialTextUI.fontSize;
		resultMaxComboTextFontSize = resultMaxComboText.fontSize;
		resultScoreTextFontSize = resultScoreText.fontSize;
		resultCoinTextFontSize = resultCoinText.fontSize;

		//비트
		beat = 60f / Singleton<SoundManager>.Instance.GetBGMInfo().BPM;
		beatDelay = beat * 0.4f;
		startDelay = beat * 10;

		//밴 블록 초기화
		BanInit();

		//노트 점멸효과
		notePoint[0].transform.DOPunchScale(Vector3.one * 0.5f, beat, 1, 1).SetLoops(-1);
		notePoint[1].transform.DOPunchScale(Vector3.one * 0.5f, beat, 1, 1).SetLoops(-1);

		//피버 게이지 효과
		_feverGauge[0].transform.DOPunchScale(Vector3.one * 0.1f, beat, 1, 1).SetLoops(-1);
		
		//폰트 변경_점수 텍스트
		Singleton<StringManager>.Instance.FontChange(scoreText, scoreTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(scorePlusRateText, scorePlusRateTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(coinPlusRateText, coinPlusRateTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultMaxComboText, resultMaxComboTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultScoreText, resultScoreTextFontSize, 1.2f);
		Singleton<StringManager>.Instance.FontChange(resultCoinText, resultCoinTextFontSize, 1.2f);
		scoreText.text = Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex] + ":" + 0;

		//화면 Fade in
		try
		{
			Singleton<ScreenFade>.Instance.FadeInPanel(0.5f);
		}
		catch
		{
		}
		
		//노트
		InvokeRepeating("MoveNote1", 0f * beat, 4f * beat);
		InvokeRepeating("MoveNote2", 1f * beat, 4f * beat);
		InvokeRepeating("MoveNote3", 2f * beat, 4f * beat);
		InvokeRepeating("MoveNote4", 3f * beat, 4f * beat);
		
		//튜토리얼 텍스트
		Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialText0", 1.2f);
	}

	void Update()
	{
		// After the game is over, a tap while the result count-up is running skips it. The running
		// tweens are replaced with 0.1 s tweens to the final values, and resultComplete is set so
		// that Result starts no further tweens. comboTween being non-null means Result has started
		// counting.
		if(musicEnd && gameOver)
		{
			if(comboTween != null && !resultComplete)
			{
				if(Input.GetMouseButtonDown(0))
				{
					resultComplete = true;
					comboTween.Kill(false);
					comboTween = DOTween.To(()=>resultCombo, x=>resultCombo = x, maxCombo, 0.1f).OnUpdate(()=>
					{
						resultMaxComboText.text = Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultCombo;
					});
					scoreTween.Kill(false);
					scoreTween = DOTween.To(()=>resultScore, x=>resultScore = x, score, 0.1f).OnUpdate(()=>
					{
						resultScoreText.text = Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultScore;
					});
					coinTween.Kill(false);
					coinTween = DOTween.To(()=>resultCoin, x=>resultCoin = x, rewardCoin, 0.1f).OnUpdate(()=>
					{
						resultCoinText.text = Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultCoin;
					});
				}
			}
		}
		else
		{
			// Gameplay branch. Taps and drags are ignored while the pointer is over UI.
			playTime += Time.deltaTime;

			if(!_manager.IsPointerOverUIObject())
			{
				//터치 및 클릭
				if(Input.GetMouseButtonDown(0))
				{
					ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					// Rays reach at most 100 units. Colour-tagged blocks and ITEM-tagged objects,
					// except SCORPIUS ones, are passed to the block manager, and any other tag is
					// only printed.
					if(Physics.Raycast(ray, out hit, 100)) //블록이 선택 됐는지 체크
					{
						emptyClick = false;

						if(hit.collider.tag.Equals("Y") || hit.collider.tag.Equals("R") || hit.collider.tag.Equals("G") || hit.collider.tag.Equals("B") || (hit.collider.tag.Contains("ITEM") && !hit.collider.tag.Contains("SCORPIUS")))
						{
							_tutorialBlockManager.InBlock(hit.transform.gameObject);
						}
						else
						{
							print(hit.collider.tag);
						}
					}
					else //빈공간 터치 체크
					{
						// A press on empty space starts a drag only in the Windows editor or with
						// exactly one touch, and never during fever.
						if(Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
						{
							if(!feverMode)
							{
								curClickPos = Input.mousePosition;
								prevClickPos = curClickPos;
								emptyClick = true;
							}
						}
					}
				}

				//클릭 시작 후 빈공간을 누르고 있었는지 체크 해서 계속 누르고 있는지 체크 빈공간을 계속 누르고 있으면 세로로 드래그 한 만큼 회전
				else if(Input.GetMouseButton(0) && emptyClick)
				{
					if(Application.platform == RuntimePlatform.WindowsEditor || Input.touchCount == 1)
					{
						BlockRotateSmooth();
					}
				}
				else if(Input.GetMouseButtonUp(0))
				{
					emptyClick = false;
				}
			}

			// Shows the active ban bonus as a percentage. For example, banScoreRate 1.3 gives (1.3
			// - 1) * 100, displayed as "+30.00%". A rate of 1 clears the text.
			if(banScoreRate > 1)
			{
				scorePlusRateText.text = Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex] + "+" + ((banScoreRate - 1) * 100).ToString("0.00") + "%";
			}
			else
			{
				scorePlusRateText.text = string.Empty;
			}
			if(banCoinPlusRate > 1)
			{
				coinPlusRateText.text = Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex] + "+" + ((banCoinPlusRate - 1) * 100).ToString("0.00") + "%";
			}
			else
			{
				coinPlusRateText.text = string.Empty;
			}
		}
		
		//안드로이드 뒤로가기 버튼
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(!Singleton<ScreenFade>.Instance.fade)
			{
				if(musicEnd)
				{
					if(!DOTween.IsTweening(gameClearPopup) && gameClearPopup.alpha == 1 && clearComplete)
					{
						gameClearPopup.DOFade(0, 0.3f);
						StartCoroutine("Result");
					}
					else if(!DOTween.IsTweening(resultPopup) && resultPopup.alpha == 1 && resultComplete)
					{
						StartCoroutine("GoToHomeCoroutine");
					}
				}
			}
		}
	}
	
	//블록이 선택되지 않은 곳 터치 시 판 회전
	void BlockRotate()
	{
		curClickPos = Input.mousePosition;
		distanceX = curClickPos.x - prevClickPos.x;
		distanceY = curClickPos.y - prevClickPos.y;

		if(distanceX > 20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
		{
			if(!DOTween.IsTweening(_tutorialBlockManager.blockSet))
			{
				//블록 회전
				_tutorialBlockManager.blockSet.DORotate(_tutorialBlockManager.blockSet.eulerAngles + Vector3.down * 90, beat);
			}
			emptyClick = false;
		}
		else if(distanceX < -20 * _manager.standardRate && Mathf.Abs(distanceY) < 50 * _manager.standardRate)
		{
			if(!DOTween.IsTweening(_tutorialBlockManager.blockSet))
			{
				//블록 회전
				_tutorialBlockManager.blockSet.DORotate(_tutorialBlockManager.blockSet.eulerAngles + Vector3.up * 90, beat);
			}
			emptyClick = false;
		}

		prevClickPos = curClickPos;
	}

	/// <summary>
	/// Rotates the block set around Y by the horizontal pointer movement since the last frame, at
	/// one degree per pixel, with the sign reversed. A drag 15 px to the right gives a -15° turn.
	/// </summary>
	void BlockRotateSmooth()
	{
		curClickPos = Input.mousePosition;
		distanceX = prevClickPos.x - curClickPos.x;
		
		_tutorialBlockManager.blockSet.Rotate(new Vector3(0, distanceX, 0));

		prevClickPos = curClickPos;
	}

	/// <summary>
	/// Lays out the four block and ban icons in a row at x = ±22.5 and ±67.5 (45 apart), scaled by
	/// screenRate. At screenRate 2 they sit at -135, -45, 45 and 135. Their y is the existing y
	/// scaled the same way.
	/// </summary>
	void BanInit()
	{
		float yPos = blockImage[0].transform.localPosition.y * _manager.screenRate;

		blockImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, yPos, 0);
		blockImage[0].transform.localScale *= _manager.screenRate;

		blockImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
		blockImage[1].transform.localScale *= _manager.screenRate;

		blockImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
		blockImage[2].transform.localScale *= _manager.screenRate;

		blockImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, yPos, 0);
		blockImage[3].transform.localScale *= _manager.screenRate;

		banImage[0].transform.localPosition = new Vector3(-67.5f * _manager.screenRate, yPos, 0);
		banImage[0].transform.localScale *= _manager.screenRate;

		banImage[1].transform.localPosition = new Vector3(-22.5f * _manager.screenRate, yPos, 0);
		banImage[1].transform.localScale *= _manager.screenRate;

		banImage[2].transform.localPosition = new Vector3(22.5f * _manager.screenRate, yPos, 0);
		banImage[2].transform.localScale *= _manager.screenRate;

		banImage[3].transform.localPosition = new Vector3(67.5f * _manager.screenRate, yPos, 0);
		banImage[3].transform.localScale *= _manager.screenRate;
	}

	//노트 이동
	void MoveNote1()
	{
		// Each pair slides linearly from its start to x = 0 over 2 beats. The notes are shown when
		// the move starts, and only the second tween schedules ArriveNote for the pair.
		movingNote[0].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[0].gameObject.SetActive(true);
		});
		movingNote[1].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[1].gameObject.SetActive(true);
		}).OnComplete(()=>
		{
			StartCoroutine(ArriveNote(0));
		});
	}
	void MoveNote2()
	{
		movingNote[2].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[2].gameObject.SetActive(true);
		});
		movingNote[3].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[3].gameObject.SetActive(true);
		}).OnComplete(()=>
		{
			StartCoroutine(ArriveNote(1));
		});
	}
	void MoveNote3()
	{
		movingNote[4].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[4].gameObject.SetActive(true);
		});
		movingNote[5].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[5].gameObject.SetActive(true);
		}).OnComplete(()=>
		{
			StartCoroutine(ArriveNote(2));
		});
	}
	void MoveNote4()
	{
		movingNote[6].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[6].gameObject.SetActive(true);
		});
		movingNote[7].transform.DOLocalMoveX(0, beat * 2).SetEase(Ease.Linear).OnStart(()=>
		{
			movingNote[7].gameObject.SetActive(true);
		}).OnComplete(()=>
		{
			StartCoroutine(ArriveNote(3));
		});
	}
	//노트 이동 끝
	
	//노트 박스에 도착
	IEnumerator ArriveNote(int index)
	{
		yield return new WaitForSeconds(beatDelay);
		switch(index)
		{
			case 0:

				movingNote[0].gameObject.SetActive(false);
				movingNote[1].gameObject.SetActive(false);
				movingNote[0].transform.localPosition = notePosition[0];
				movingNote[1].transform.localPosition = notePosition[1];
				break;

			case 1:

				movingNote[2].gameObject.SetActive(false);
				movingNote[3].gameObject.SetActive(false);
				movingNote[2].transform.localPosition = notePosition[0];
				movingNote[3].transform.localPosition = notePosition[1];
				break;

			case 2:
				
				movingNote[4].gameObject.SetActive(false);
				movingNote[5].gameObject.SetActive(false);
				movingNote[4].transform.localPosition = notePosition[0];
				movingNote[5].transform.localPosition = notePosition[1];
				break;

			case 3:

				movingNote[6].gameObject.SetActive(false);
				movingNote[7].gameObject.SetActive(false);
				movingNote[6].transform.localPosition = notePosition[0];
				movingNote[7].transform.localPosition = notePosition[1];
				break;
		}
	}
	//노트 박스에 도착 끝
	
	//이펙트
	public void ComboEffect()
	{
		// Only tracks the highest combo-list length seen so far. The result screen counts up to
		// this value.
		int count = _tutorialBlockManager.combo.Count;
		if(maxCombo < count)
		{
			maxCombo = count;
		}
	}
	
	public void FeverEffect()
	{
		float time = 0.3f;
		// Earlier tweens are killed and the text snapped to zero scale and alpha, so a repeated
		// call restarts the pop cleanly. The text then grows and fades in over 0.3 s, fades out
		// over another 0.3 s, and its scale snaps back to zero.
		_feverSizeRed.transform.DOKill(false);
		_feverSizeRed.DOKill(false);
		_feverSizeYellow.DOKill(false);
		_feverSizeRed.transform.DOScale(0, 0);
		_feverSizeRed.DOFade(0, 0);
		_feverSizeYellow.DOFade(0, 0);
		
		_feverSizeRed.text = "X" + feverCombo;
		_feverSizeYellow.text = "X" + feverCombo;
		
		_feverSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=>
		{
			_feverSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_feverSizeRed.DOFade(1, time).OnComplete(()=>
		{
			_feverSizeRed.DOFade(0, time);
		});
		_feverSizeYellow.DOFade(1, time).OnComplete(()=>
		{
			_feverSizeYellow.DOFade(0, time);
		});
	}
	
	public void MissEffect()
	{
		float time = 0.3f;
		// MissEffect and IncorrectEffect share the same two text objects, so whichever is called
		// last replaces the other's animation.
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);
		_missSizeRed.transform.DOScale(0, 0);
		_missSizeRed.DOFade(0, 0);
		_missSizeWhite.DOFade(0, 0);
		
		_missSizeRed.text = "MISS";
		_missSizeWhite.text = "MISS";
		
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=>
		{
			_missSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_missSizeRed.DOFade(1, time).OnComplete(()=>
		{
			_missSizeRed.DOFade(0, time);
		});
		_missSizeWhite.DOFade(1, time).OnComplete(()=>
		{
			_missSizeWhite.DOFade(0, time);
		});
	}
	
	public void IncorrectEffect()
	{
		float time = 0.3f;
		_missSizeRed.transform.DOKill(false);
		_missSizeRed.DOKill(false);
		_missSizeWhite.DOKill(false);
		_missSizeRed.transform.DOScale(0, 0);
		_missSizeRed.DOFade(0, 0);
		_missSizeWhite.DOFade(0, 0);
		
		_missSizeRed.text = "INCORRECT";
		_missSizeWhite.text = "INCORRECT";
		
		_missSizeRed.transform.DOScale(Vector3.one, time).OnComplete(()=>
		{
			_missSizeRed.transform.DOScale(Vector3.zero, 0);
		});
		_missSizeRed.DOFade(1, time).OnComplete(()=>
		{
			_missSizeRed.DOFade(0, time);
		});
		_missSizeWhite.DOFade(1, time).OnComplete(()=>
		{
			_missSizeWhite.DOFade(0, time);
		});
	}
	
	public void ChangeMovingNoteColor(Block block)
	{
		// DOKill on the Images stops only earlier colour tweens. The move tweens target the
		// transforms, so they keep running.
		movingNote[0].DOKill(false);
		movingNote[1].DOKill(false);
		movingNote[2].DOKill(false);
		movingNote[3].DOKill(false);
		movingNote[4].DOKill(false);
		movingNote[5].DOKill(false);
		movingNote[6].DOKill(false);
		movingNote[7].DOKill(false);

		// Flashes every note in the block's colour, then fades it to white over 0.5 s. For other
		// block values the current colour is kept but still fades to white.
		if(block == Block.Y)
		{
			movingNote[0].color = _manager.blockColors[0];
			movingNote[1].color = _manager.blockColors[0];
			movingNote[2].color = _manager.blockColors[0];
			movingNote[3].color = _manager.blockColors[0];
			movingNote[4].color = _manager.blockColors[0];
			movingNote[5].color = _manager.blockColors[0];
			movingNote[6].color = _manager.blockColors[0];
			movingNote[7].color = _manager.blockColors[0];
		}
		else if(block == Block.R)
		{
			movingNote[0].color = _manager.blockColors[1];
			movingNote[1].color = _manager.blockColors[1];
			movingNote[2].color = _manager.blockColors[1];
			movingNote[3].color = _manager.blockColors[1];
			movingNote[4].color = _manager.blockColors[1];
			movingNote[5].color = _manager.blockColors[1];
			movingNote[6].color = _manager.blockColors[1];
			movingNote[7].color = _manager.blockColors[1];
		}
		else if(block == Block.G)
		{
			movingNote[0].color = _manager.blockColors[2];
			movingNote[1].color = _manager.blockColors[2];
			movingNote[2].color = _manager.blockColors[2];
			movingNote[3].color = _manager.blockColors[2];
			movingNote[4].color = _manager.blockColors[2];
			movingNote[5].color = _manager.blockColors[2];
			movingNote[6].color = _manager.blockColors[2];
			movingNote[7].color = _manager.blockColors[2];
		}
		else if(block == Block.B)
		{
			movingNote[0].color = _manager.blockColors[3];
			movingNote[1].color = _manager.blockColors[3];
			movingNote[2].color = _manager.blockColors[3];
			movingNote[3].color = _manager.blockColors[3];
			movingNote[4].color = _manager.blockColors[3];
			movingNote[5].color = _manager.blockColors[3];
			movingNote[6].color = _manager.blockColors[3];
			movingNote[7].color = _manager.blockColors[3];
		}
		
		movingNote[0].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[1].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[2].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[3].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[4].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[5].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[6].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
		movingNote[7].DOColor(Color.white, 0.5f).SetEase(Ease.Linear);
	}

	//밴 블록 경고 시각 효과
	public void ChangeBanBlock(Block block)
	{
		// Sets the banned colour and its score and coin multipliers, flashes both warning icons
		// once (fade in, then back out), and shows the matching ban icon. The mapping is Y to icon
		// 3, R to 0, G to 1 and B to 2. The default case clears the ban and shows no icon.
		switch(block)
		{
			case Block.Y:

				warning[0].color = _manager.colorA;
				warning[1].color = _manager.colorA;
				warning[0].sprite = warningSprite[0];
				warning[1].sprite = warningSprite[0];
				warning[0].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				warning[1].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				
				banBlock = Block.Y;
				banScoreRate = banScoreRates[1];
				banCoinPlusRate = banCoinPlusRates[1];
				
				banImage[0].gameObject.SetActive(false);
				banImage[1].gameObject.SetActive(false);
				banImage[2].gameObject.SetActive(false);
				banImage[3].gameObject.SetActive(true);
				
				break;
			
			case Block.R:
				
				warning[0].color = _manager.colorA;
				warning[1].color = _manager.colorA;
				warning[0].sprite = warningSprite[1];
				warning[1].sprite = warningSprite[1];
				warning[0].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				warning[1].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				
				banBlock = Block.R;
				banScoreRate = banScoreRates[2];
				banCoinPlusRate = banCoinPlusRates[2];
				
				banImage[0].gameObject.SetActive(true);
				banImage[1].gameObject.SetActive(false);
				banImage[2].gameObject.SetActive(false);
				banImage[3].gameObject.SetActive(false);
				
				break;
			
			case Block.G:
				
				warning[0].color = _manager.colorA;
				warning[1].color = _manager.colorA;
				warning[0].sprite = warningSprite[2];
				warning[1].sprite = warningSprite[2];
				warning[0].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				warning[1].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				
				banBlock = Block.G;
				banScoreRate = banScoreRates[3];
				banCoinPlusRate = banCoinPlusRates[3];
				
				banImage[0].gameObject.SetActive(false);
				banImage[1].gameObject.SetActive(true);
				banImage[2].gameObject.SetActive(false);
				banImage[3].gameObject.SetActive(false);
				
				break;
			
			case Block.B:
				
				warning[0].color = _manager.colorA;
				warning[1].color = _manager.colorA;
				warning[0].sprite = warningSprite[3];
				warning[1].sprite = warningSprite[3];
				warning[0].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
				warning[1].DOFade(1, 0.5f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);

				banBlock = Block.B;
				banScoreRate = banScoreRates[4];
				banCoinPlusRate = banCoinPlusRates[4];
				
				banImage[0].gameObject.SetActive(false);
				banImage[1].gameObject.SetActive(false);
				banImage[2].gameObject.SetActive(true);
				banImage[3].gameObject.SetActive(false);

				break;
			
			default:

				warning[0].color = _manager.colorA;
				banBlock = Block.NONE;
				banScoreRate = banScoreRates[0];
				banCoinPlusRate = banCoinPlusRates[0];
				
				banImage[0].gameObject.SetActive(false);
				banImage[1].gameObject.SetActive(false);
				banImage[2].gameObject.SetActive(false);
				banImage[3].gameObject.SetActive(false);
				
				break;
		}
	}

	//피버 게이지
	public void FeverAdd(Block block, int count = 1)
	{
		// A block is added only when the list is empty or its last entry differs from the new
		// block, so adding the same block twice in a row changes nothing.
		if(_tutorialBlockManager.feverCombo.Count > 0)
		{
			if(_tutorialBlockManager.feverCombo[_tutorialBlockManager.feverCombo.Count - 1] != block)
			{
				// The gauge shows at most 11 entries, so _feverGauge needs that many slots.
				// feverTime is rebuilt from the first addCount entries. For example, [Y, R] plus G
				// gives 0.1 + 0.26 + 0.48 = 0.84 s, with slot 2 coloured Y, slot 1 R and slot 0 G.
				int addCount = _tutorialBlockManager.feverCombo.Count + count;
				if(addCount > 11)
				{
					addCount = 11;
				}
				feverTime = 0f;
				for(int i = 0; i < count; i++)
				{
					_tutorialBlockManager.feverCombo.Add(block);
				}
				for(int i = 0; i < addCount; i++)
				{
					Block temp = _tutorialBlockManager.feverCombo[i];
					switch(temp)
					{
						case Block.Y:
							feverTime += 0.1f;
							_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[0], beat);
							break;
						case Block.R:
							feverTime += 0.26f;
							_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[1], beat);
							break;
						case Block.G:
							feverTime += 0.48f;
							_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[2], beat);
							break;
						case Block.B:
							feverTime += 0.8f;
							_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[3], beat);
							break;
						default:
							feverTime += 1f;
							_feverGauge[addCount - 1 - i].DOColor(Color.magenta, beat);
							break;
					}
					// Only the first count iterations also fade their slot in.
					if(i < count)
					{
						_feverGauge[addCount - 1 - i].DOFade(1, beat);
					}
				}
			}
		}
		else
		{
			int addCount = _tutorialBlockManager.feverCombo.Count + count;
			if(addCount > 11)
			{
				addCount = 11;
			}
			feverTime = 0f;
			for(int i = 0; i < count; i++)
			{
				_tutorialBlockManager.feverCombo.Add(block);
			}
			for(int i = 0; i < addCount; i++)
			{
				Block temp = _tutorialBlockManager.feverCombo[i];
				switch(temp)
				{
					case Block.Y:
						feverTime += 0.1f;
						_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[0], beat);
						break;
					case Block.R:
						feverTime += 0.26f;
						_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[1], beat);
						break;
					case Block.G:
						feverTime += 0.48f;
						_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[2], beat);
						break;
					case Block.B:
						feverTime += 0.8f;
						_feverGauge[addCount - 1 - i].DOColor(_manager.blockColors[3], beat);
						break;
					default:
						feverTime += 1f;
						_feverGauge[addCount - 1 - i].DOColor(Color.magenta, beat);
						break;
				}
				if(i < count)
				{
					_feverGauge[addCount - 1 - i].DOFade(1, beat);
				}
			}
		}
	}
	public void FeverCheck()
	{
		// At feverCount entries fever starts, adding the 5 s base time. For example, 0.84 + 5
		// gives 5.84 s.
		if(_tutorialBlockManager.feverCombo.Count >= feverCount)
		{
			if(!musicEnd) //노래가 끝났으면 피버 X
			{
				print("FEVER!!");
				feverTime += feverBaseTime;
				StartCoroutine("FeverOn");
			}
		}
	}
	IEnumerator FeverOn()
	{
		// Notes are hidden during fever. Their timers keep running, so they reappear in step when
		// fever ends.
		notePoint[0].enabled = false;
		notePoint[1].enabled = false;
		for(int i = 0; i < movingNote.Length; i++)
		{
			movingNote[i].enabled = false;
		}
		
		Singleton<SoundManager>.Instance.FeverPlay();
		
		feverMode = true;
		_fever.DOFade(1, 0.3f);
		// The shake lasts the whole fever, which is feverTime plus the item bonus.
		_fever.transform.DOShakePosition(feverTime + _itemManager.virgoFeverTimePlus, 10, 10, 90, false, false);
		
		_feverBackground[0].gameObject.SetActive(true);
		_feverBackground[1].gameObject.SetActive(true);
		_feverBackground[0].GetComponent<Image>().DOFade(1, 0.3f);
		_feverBackground[1].GetComponent<Image>().DOFade(1, 0.3f);
		StartCoroutine("FeverBackGround");
		_tutorialBlockManager.StartCoroutine("FeverBlockSpawn");

		Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialText8", 1.2f);
		tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=>
		{
			Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialText9", 1.2f);
		});
		tutorialTextUI.DOFade(1, 0.3f).SetDelay(0.3f).OnComplete(()=>
		{
			Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialRichText9", 1.2f);
		});
		
		// The gauge is cleared with fever = true so that feverTime, which the waits below still
		// need, is kept.
		FeverClear(true);
		
		// The last 3.3 s of fever are spent fading out the audio and backgrounds. With 5.84 s of
		// fever and no bonus, the fade starts after 2.54 s. Fever mode ends 3.0 s after that.
		yield return new WaitForSeconds(feverTime + _itemManager.virgoFeverTimePlus - 3.3f);
		Singleton<SoundManager>.Instance.feverAudio.DOFade(0, 3.3f).SetEase(Ease.Linear);
		_feverBackground[0].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(()=>
		{
			_feverBackground[0].gameObject.SetActive(false);
		});
		_feverBackground[1].GetComponent<Image>().DOFade(0, 3.3f).OnComplete(()=>
		{
			_feverBackground[1].gameObject.SetActive(false);
		});

		yield return new WaitForSeconds(3.0f);
		
		Singleton<SoundManager>.Instance.FeverStop();

		feverMode = false;
		feverTime = 0f;
		feverCombo = 0;
		StopCoroutine("FeverBackGround");
		_tutorialBlockManager.StopCoroutine("FeverBlockSpawn");
		
		_fever.DOFade(0, 0.3f);
		_fever.transform.DOKill(false);
		_tutorialBlockManager.blockSet.DORotate(Vector3.zero, 0.3f, RotateMode.FastBeyond360);
		
		_feverGaugeTransform.gameObject.SetActive(true);

		notePoint[0].enabled = true;
		notePoint[1].enabled = true;
		for(int i = 0; i < movingNote.Length; i++)
		{
			movingNote[i].enabled = true;
		}

		Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialText9", 1.2f);
		tutorialTextUI.DOFade(0, 0.3f).OnComplete(()=>
		{
			Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialText10", 1.2f);
		});
		yield return new WaitForSeconds(0.3f);
		tutorialTextUI.DOFade(1, 0.3f).OnComplete(()=>
		{
			Singleton<StringManager>.Instance.StringChange(tutorialTextUI, tutorialTextUIFontSize, "TutorialRichText10", 1.2f);
		});

		// In the tutorial, fever always leads to the stage clear.
		StartCoroutine("GameClear");
	}
	IEnumerator FeverBackGround()
	{
		// Runs for one frame, then starts a fresh copy of itself. This repeats until feverMode is
		// false or StopCoroutine stops it by name. The two backgrounds scroll up at 1000 units/s,
		// and whichever reaches y 1280 jumps 1280 below the other to form an endless loop.
		// Meanwhile the block set spins at 400°/s.
		if(feverMode)
		{
			_feverBackground[0].localPosition += Vector3.up * 1000 * Time.deltaTime;
			_feverBackground[1].localPosition += Vector3.up * 1000 * Time.deltaTime;
			if(_feverBackground[0].localPosition.y >= 1280)
			{
				_feverBackground[0].localPosition = _feverBackground[1].localPosition + Vector3.down * 1280;
			}
			if(_feverBackground[1].localPosition.y >= 1280)
			{
				_feverBackground[1].localPosition = _feverBackground[0].localPosition + Vector3.down * 1280;
			}
			_tutorialBlockManager.blockSet.Rotate(Vector3.up * 400 * Time.deltaTime);
			
			yield return null;
			StartCoroutine("FeverBackGround");
		}
	}
	
	public void FeverClear(bool fever = false)
	{
		// Slots 1 and up become white and transparent. Slot 0 stays visible and gray, so the
		// pulsing base of the gauge remains.
		for(int i = 1; i < _feverGauge.Length; i++)
		{
			_feverGauge[i].DOKill(false);
			_feverGauge[i].DOColor(Color.white, 0.3f);
			_feverGauge[i].DOFade(0, 0.3f);
		}
		_feverGauge[0].DOKill(false);
		_feverGauge[0].DOColor(_manager.colorGray, 0.3f);
		
		// fever = true hides the gauge and keeps feverTime. Otherwise feverTime is reset. In both
		// cases the combo list is emptied.
		if(fever)
		{
			_feverGaugeTransform.gameObject.SetActive(false);
		}
		else
		{
			feverTime = 0;
		}

		_tutorialBlockManager.feverCombo.Clear();
	}
	
	public IEnumerator GameClear()
	{
		// Waits until fever ends, so the clear never overlaps with fever.
		while(feverMode)
		{
			yield return null;
		}
		
		musicEnd = true;
		
		Singleton<SoundManager>.Instance.BGMStop();
		_tutorialSoundManager.Clear();
		
		for(int i = 0; i < _tutorialBlockManager.workBlockLists.Count; i++)
		{
			// Blocks shake for startDelay (10 beats), then are hidden and their colliders
			// disabled. Only the first five in the list emit a particle burst.
			_tutorialBlockManager.workBlockLists[i].blockTransform.DOShakeScale(startDelay, 0.15f, 10, 90, false);
		}
		yield return new WaitForSeconds(startDelay);

		int count = 5;
		for(int i = 0; i < _tutorialBlockManager.workBlockLists.Count; i++)
		{
			_tutorialBlockManager.workBlockLists[i].selected = false;
			_tutorialBlockManager.workBlockLists[i].blockCollider.enabled = false;
			_tutorialBlockManager.workBlockLists[i].blockRenderer.enabled = false;
			_tutorialBlockManager.workBlockLists[i].blockChildRenderer.enabled = false;
			
			if(count > 0)
			{
				count--;
				switch(_tutorialBlockManager.workBlockLists[i].type)
				{
					case Block.Y:
						_tutorialBlockManager.ParticleEffect(_tutorialBlockManager.workBlockLists[i].blockTransform.position, Block.Y);
						break;
					case Block.R:
						_tutorialBlockManager.ParticleEffect(_tutorialBlockManager.workBlockLists[i].blockTransform.position, Block.R);
						break;
					case Block.G:
						_tutorialBlockManager.ParticleEffect(_tutorialBlockManager.workBlockLists[i].blockTransform.position, Block.G);
						break;
					case Block.B:
						_tutorialBlockManager.ParticleEffect(_tutorialBlockManager.workBlockLists[i].blockTransform.position, Block.B);
						break;
					default:
						_tutorialBlockManager.ParticleEffect(_tutorialBlockManager.workBlockLists[i].blockTransform.position, Block.NONE);
						break;
				}
			}
		}
		yield return new WaitForSeconds(1f);

		// CancelInvoke stops the note loop. KillAll stops every tween, including the infinite
		// pulses, before the popups start their own fades.
		CancelInvoke();
		gameOver = true;
		_tutorialSoundManager.GameClearBGM();
		_tutorialSoundManager.PlayClapping();
		
		DOTween.KillAll(false);
		
		//스테이지 클리어(골든타임 테이블)
		if((int)_itemManager.GetItem(0).level == 0)
		{
			_itemManager.ItemLevelAdd(0);
			rewardCoin = 1000;
			
			if(!DOTween.IsTweening(gameClearPopup) && gameClearPopup.alpha != 1)
			{
				gameClearPopup.DOFade(1, 0.3f);
				gameClearPopup.blocksRaycasts = true;
				
				yield return new WaitForSeconds(0.3f);
				if(!clearComplete)
				{
					clearNextTextGroup.DOFade(1, 0.5f);
				}
					
				yield return new WaitForSeconds(0.5f);
				if(!clearComplete)
				{
					clearNextStageImage.DOFade(1, 0.5f);
					clearNextStageName.DOFade(1, 0.5f);
					clearNextItemImage.DOFade(1, 0.5f);
					clearNextItemName.DOFade(1, 0.5f);
				}

				yield return new WaitForSeconds(0.5f);
			}
		}
		else
		{
			rewardCoin = 0;
			StartCoroutine("Result");
		}

		clearComplete = true;
	}
	
	public void GameClearNext()
	{
		// The button works only once the popup is fully shown, not tweening, and GameClear has
		// finished.
		if(!DOTween.IsTweening(gameClearPopup) && gameClearPopup.alpha == 1 && clearComplete)
		{
			Singleton<SoundManager>.Instance.Click();
			
			gameClearPopup.DOFade(0, 0.3f);
			StartCoroutine("Result");
		}
	}
	
	public IEnumerator Result()
	{
		// Runs only if the result popup is not already shown or tweening, so a repeated call does
		// nothing. Coins are added once, 0.3 s after the popup opens.
		if(!DOTween.IsTweening(resultPopup) && resultPopup.alpha != 1)
		{
			resultComplete = false;
			resultPopup.DOFade(1, 0.3f);
			resultPopup.blocksRaycasts = true;
			
			yield return new WaitForSeconds(0.3f);
			
			StartCoroutine("ResultScoreSound");
			
			Singleton<User>.Instance.AddUserCoin(rewardCoin);

			// Combo, score and coins count up one after another, one second each. A tap in Update
			// sets resultComplete, and no later stage starts after that.
			if(!resultComplete)
			{
				comboTween = DOTween.To(()=>resultCombo, x=>resultCombo = x, maxCombo, 1f).SetEase(Ease.Linear).OnUpdate(()=>
				{
					resultMaxComboText.text = Singleton<StringManager>.Instance.stringList["MaxCombo"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultCombo;
				});
			}
			yield return new WaitForSeconds(1f);
			if(!resultComplete)
			{
				scoreTween = DOTween.To(()=>resultScore, x=>resultScore = x, score, 1f).SetEase(Ease.Linear).OnUpdate(()=>
				{
					resultScoreText.text = Singleton<StringManager>.Instance.stringList["Score"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultScore;
				});
			}
			yield return new WaitForSeconds(1f);
			if(!resultComplete)
			{
				coinTween = DOTween.To(()=>resultCoin, x=>resultCoin = x, rewardCoin, 1f).SetEase(Ease.Linear).OnUpdate(()=>
				{
					resultCoinText.text = Singleton<StringManager>.Instance.stringList["Coin"][(int)Singleton<AppInfomation>.Instance.countryIndex] + " " + resultCoin;
				}).OnComplete(()=>
				{
					resultComplete = true;
				});
			}
		}
	}
	
	/// <summary>
	/// Plays the score sound every 0.1 s while the count-up is still running.
	/// </summary>
	IEnumerator ResultScoreSound()
	{
		_tutorialSoundManager.PlayScore();

		yield return new WaitForSeconds(0.1f);
		
		if(musicEnd && gameOver)
		{
			if(!resultComplete)
			{
				StartCoroutine("ResultScoreSound");
			}
		}
	}
	
	public void Home()
	{
		if(!Singleton<ScreenFade>.Instance.fade)
		{
			Singleton<SoundManager>.Instance.Click();
			// Leaving is allowed during play, or after the game has ended once the result has
			// finished.
			if((musicEnd && resultComplete) || !musicEnd)
			{
				StartCoroutine("GoToHomeCoroutine");
			}
		}
	}
	
	IEnumerator GoToHomeCoroutine()
	{
		// A failed fade is ignored, so the scene change still happens.
		try
		{
			Singleton<ScreenFade>.Instance.FadeOutPanel(0.5f, false);
		}
		catch
		{
		}
		yield return new WaitForSeconds(0.5f);

		// The lobby scene name is stored on Manager before the Loading scene loads.
		_manager.loadingSceneName = "02_Lobby";
		SceneManager.LoadScene("Loading");
	}
}
