/*
 * Shows the achievement, challenge and stats progress screen. Start saves achievement state,
 * forces the hidden Loading filter and builds achievement rows and challenge rows in two
 * coroutines that add one row per frame, while PopulateStats fills the stats panel at once.
 * MonitorLoadingCoroutine waits for both coroutines to clear their loading flags, then hides the
 * spinner and switches to the All filter. Left and right step through the filters, each of which
 * hides every row, shows its own set and renumbers the visible rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ProgressController : MenuController {
	
	public float scrollbarSensitivity = 2;
	
	public Scrollbar scrollbar;
	public GameObject maskContainer;
	public GameObject achievementProgressPrefab;
	public GameObject achievementProgressHeader;
	public GameObject challengeProgressPrefab;
	public GameObject challengeDataHeader;
	public GameObject allTab;
	public GameObject incompleteTab;
	public GameObject completeTab;
	public GameObject challengesTab;
	public Image loadingIndicator;
	public GameObject statsContainer;
	public GameObject nameValuePrefab;
	public CanvasGroup canvasGroup;

	/// <summary>
	/// Left and right add or subtract one, so the order matters: All is 0 and Challenges is 3,
	/// while Loading and Max mark the ends of the reachable range.
	/// </summary>
	private enum FilterState {
		Loading = -1, All, Incomplete, Complete, Challenges, Max
	}

	private FilterState filterState;
	private List<AchievementProgress> allAchievements = new List<AchievementProgress>();
	private List<AchievementProgress> filteredAchievements = new List<AchievementProgress>();
	private List<ChallengeProgress> allChallengeProgress = new List<ChallengeProgress>();
	/// <summary>
	/// Both flags start true, so Update ignores input and the monitor waits until each coroutine
	/// has finished.
	/// </summary>
	private bool loadingAchievements = true;
	private bool loadingChallengeData = true;
	/// <summary>
	/// Number of rows the current filter shows, which sets the scrollbar step count.
	/// </summary>
	private int resultCount;
	
	private void Start () {
		AchievementsManager.shared.CheckAndSave();
		SetFilterState(FilterState.Loading, true);
		PopulateAchievements();
		PopulateChallengeData();
		PopulateStats();
		StartCoroutine(MonitorLoadingCoroutine());
	}
	
	private void PopulateAchievements () {
		StartCoroutine(PopulateAchievementsCoroutine());
	}
	
	private IEnumerator PopulateAchievementsCoroutine () {
		loadingAchievements = true;
		// Sorted by percent complete, highest first, so nearly finished achievements lead the
		// list.
		List<Achievement> achievements = AchievementsManager.shared.achievements.OrderByDescending(a => AchievementsManager.shared.PercentComplete(a)).ToList();
		for (int i=0; i < achievements.Count; i++) {
			GameObject achievementProgressInstance = Instantiate(achievementProgressPrefab);
			achievementProgressInstance.transform.SetParent(maskContainer.transform, false);
			AchievementProgress achievementProgress = achievementProgressInstance.GetComponent<AchievementProgress>();
			achievementProgress.SetAchievement(achievements[i]);
			// Rows start hidden, and SetFilterState decides which ones become visible.
			achievementProgress.gameObject.SetActive(false);
			allAchievements.Add(achievementProgress);
			// Spreads instantiation across frames at one row per frame.
			yield return new WaitForEndOfFrame();
		}
		
		// Each tab label wraps its count in callout codes; e.g. 12 rows with 5 complete give tab
		// counts of 12, 7 and 5.
		allTab.GetComponentInChildren<Text>().text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + allAchievements.Count + Constants.CALLOUT_CODE_END + " " + LocaleManager.Value("achievements", "achievements").ToUpper());
		incompleteTab.GetComponentInChildren<Text>().text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + allAchievements.Where(a => !a.complete).Count() + Constants.CALLOUT_CODE_END + " " + LocaleManager.Value("achievements", "incomplete").ToUpper());
		completeTab.GetComponentInChildren<Text>().text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + allAchievements.Where(a => a.complete).Count() + Constants.CALLOUT_CODE_END + " " + LocaleManager.Value("achievements", "complete").ToUpper());
		loadingAchievements = false;
	}
	
	private void PopulateChallengeData () {
		StartCoroutine(PopulateChallengeDataCoroutine());
	}
	
	private IEnumerator PopulateChallengeDataCoroutine () {
		loadingChallengeData = true;
		// One challenge row per map returned by Tools.GetMaps(true).
		MapInfo[] allMaps = Tools.GetMaps(true);
		for (int i=0; i < allMaps.Length; i++) {
			GameObject challengeProgressInstance = Instantiate(challengeProgressPrefab);
			challengeProgressInstance.transform.SetParent(maskContainer.transform, false);
			ChallengeProgress challengeProgress = challengeProgressInstance.GetComponent<ChallengeProgress>();
			challengeProgress.SetMap(allMaps[i]);
			challengeProgress.gameObject.SetActive(false);
			allChallengeProgress.Add(challengeProgress);
			yield return new WaitForEndOfFrame();
		}
		
		// The challenges tab shows overall challenge completion as a whole percentage, not a
		// count.
		challengesTab.GetComponentInChildren<Text>().text = Tools.FormatText(Constants.CALLOUT_CODE_BEGIN + DataManager.shared.ChallengePercentageComplete().ToIntPercentage() + "%" + Constants.CALLOUT_CODE_END + " " + LocaleManager.Value("achievements", "challenges").ToUpper());
		loadingChallengeData = false;
	}
	
	private void PopulateStats () {
		// Special stats are skipped. Values read as value/max when the maximum is positive, e.g.
		// 7/10, and as the bare value otherwise.
		foreach (AchievementStat stat in AchievementsManager.shared.stats.Values) {
			if (stat.type == AchievementConditionType.Special) continue;
			
			GameObject statContainer = Instantiate(nameValuePrefab);
			statContainer.transform.SetParent(statsContainer.transform, false);
			
			string title = LocaleManager.Value("achievements", "stat-" + stat.type.GetMeta().Title);
			int max = stat.MaximumValue();
			string value = stat.Value().ToString() + ((max > 0) ? "/" + max : string.Empty);
			statContainer.GetComponent<NameValueLabel>().SetNameValue(title, value);
		}
	}
	
	/// <summary>
	/// Polls once per frame, and the unforced switch to All at the end is what first makes rows
	/// visible.
	/// </summary>
	private IEnumerator MonitorLoadingCoroutine () {
		loadingIndicator.gameObject.SetActive(true);
		while (IsLoading()) {
			yield return new WaitForEndOfFrame();
		}
		loadingIndicator.gameObject.SetActive(false);
		SetFilterState(FilterState.All);
	}
	
	private bool IsLoading () {
		return (loadingAchievements || loadingChallengeData);
	}
	
	private void SetFilterState (FilterState newFilterState, bool force=false) {
		// Out-of-range states are ignored unless forced, so left on All or right on Challenges
		// does nothing; only Start forces Loading, which hides everything and turns on no tab.
		if (newFilterState <= FilterState.Loading || newFilterState >= FilterState.Max) {
			if (!force) return;
		}
		filterState = newFilterState;

		// Every row, header and tab toggle is reset first, so each case turns on only its own set.
		allAchievements.ForEach(a => a.gameObject.SetActive(false));
		achievementProgressHeader.SetActive(false);
		
		allChallengeProgress.ForEach(c => c.gameObject.SetActive(false));
		challengeDataHeader.SetActive(false);
		
		allTab.GetComponent<Toggle>().isOn = false;
		completeTab.GetComponent<Toggle>().isOn = false;
		incompleteTab.GetComponent<Toggle>().isOn = false;
		challengesTab.GetComponent<Toggle>().isOn = false;
		
		switch (filterState) {
			case FilterState.Loading:
				// no loading refreshes
				break;
			case FilterState.All:
				filteredAchievements = allAchievements;
				filteredAchievements.ForEach(a => a.gameObject.SetActive(true));
				achievementProgressHeader.SetActive(true);
				resultCount = filteredAchievements.Count;
				
				allTab.GetComponent<Toggle>().isOn = true;
				allTab.GetComponent<Toggle>().Select();
				break;
			case FilterState.Complete:
				// Complete and Incomplete build a new list from each row's complete flag.
				filteredAchievements = allAchievements.Where(a => a.complete).ToList();
				filteredAchievements.ForEach(a => a.gameObject.SetActive(true));
				achievementProgressHeader.SetActive(true);
				resultCount = filteredAchievements.Count;
				
				completeTab.GetComponent<Toggle>().isOn = true;
				completeTab.GetComponent<Toggle>().Select();
				break;
			case FilterState.Incomplete:
				filteredAchievements = allAchievements.Where(a => !a.complete).ToList();
				filteredAchievements.ForEach(a => a.gameObject.SetActive(true));
				achievementProgressHeader.SetActive(true);
				resultCount = filteredAchievements.Count;
				
				incompleteTab.GetComponent<Toggle>().isOn = true;
				incompleteTab.GetComponent<Toggle>().Select();
				break;
			case FilterState.Challenges:
				// Challenges shows every challenge row under its own header while all achievement
				// rows stay hidden.
				filteredAchievements.Clear();
				allChallengeProgress.ForEach(c => c.gameObject.SetActive(true));
				challengeDataHeader.SetActive(true);
				resultCount = allChallengeProgress.Count;
				
				
				challengesTab.GetComponent<Toggle>().isOn = true;
				challengesTab.GetComponent<Toggle>().Select();
				break;
		}
		
		UpdateUI();
		
	}
	
	private void UpdateUI () {
		// One step per scrollbarSensitivity rows, truncated: 25 rows at sensitivity 2 give 12
		// steps.
		scrollbar.numberOfSteps = (int) (resultCount/scrollbarSensitivity);
		scrollbar.Select();
		scrollbar.value = 1;
		
		switch (filterState) {
			case FilterState.All:
			case FilterState.Incomplete:
			case FilterState.Complete:
				// Visible rows get consecutive row indexes from 0 in list order.
				for (int i=0; i < filteredAchievements.Count; i++) {
					filteredAchievements[i].SetRowIndex(i);
				}
				break;
			case FilterState.Challenges:
				for (int i=0; i < allChallengeProgress.Count; i++) {
					allChallengeProgress[i].SetRowIndex(i);
				}
				break;
		}
	}
	
	private void Update () {
		// Input is ignored once Back has made the canvas non-interactive, and while rows are still
		// loading.
		if (!canvasGroup.interactable) return;
		
		if (IsLoading()) return;

		if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Cancel)) {
			Back();
		}
		
		if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Left)) {
			// handle left input
			SetFilterState(filterState-1);
		}
		
		if (ControllerManager.shared.WasPressedByAnyone(Options.Input.Right)) {
			// handle right
			SetFilterState(filterState+1);
		}
	}

	public void Back () {
		// Turning interactivity off first stops Update from reading input during the scene change.
		canvasGroup.interactable = false;
		SetNextScene("TitleScene", false);
	}
	
}
