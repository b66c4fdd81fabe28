/*
 * Shows release notes on a scrollable text panel. Awake draws any cached notes at once, then
 * requests a fresh copy and shows a spinner; CloudDataReceivedEvent redraws and hides the spinner
 * when the notes arrive. SetChangelogText keeps only the newest entries and restyles the headings.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using DG.Tweening;

public class ChangelogController : MenuController
{
	#region Locals
	
	public int entryLimit = 5;
	public float populateSpeed = 0.05f;
	public float scrollbarSensitivity = 2f;
	
	public Text changelogText;
	
	public Image spinner;
	
	public Scrollbar scrollbar;
	
	#endregion
	
	#region Setup & Shutdown
	
	public override void Awake()
	{
		base.Awake();
		
		SetChangelogText(CloudDataManager.shared.GetCloudDataForType(CloudDataType.ReleaseNotes));
		EventManager.shared.StartListening(this, Notifications.CloudDataReceivedEvent, CloudDataReceivedEvent);
		
		spinner.gameObject.SetActive(true);
		CloudDataManager.shared.FetchCloudDataForType(CloudDataType.ReleaseNotes);
	}
	
	private void SetChangelogText(string newText)
	{
		// The capture group keeps each top-level heading in the split, so versions is [preamble,
		// heading1, body1, heading2, body2, ...]; indices 1 to entryLimit*2 keep that many heading
		// and body pairs, e.g. 1 to 10 for 5 entries.
		string[] versions = Regex.Split(newText, "(^#{1} .*$)", RegexOptions.Multiline);
		string result = versions[0];
		for (int i = 1; i <= (entryLimit * 2); i++)
		{
			if (i >= versions.Count())
			{
				break;
			}
			
			result += versions[i];
		}
		
		result = Regex.Replace(result, "^#{1} .*$", match => {
			string entry = match.ToString().Replace("# ", string.Empty);
			entry += "  ";
			// Each version heading is padded with dashes to 80 characters, forming a rule line
			// after the title.
			while (entry.Length < 80)
			{
				entry += "-";
			}
			entry = Constants.CALLOUT_BEGIN + entry + Constants.CALLOUT_END;
			
			return entry;
		}, RegexOptions.Multiline);
		
		result = Regex.Replace(result, "^#{3} .*$", match => {
			return Constants.CALLOUT_CODE_BEGIN + match.ToString().Replace("### ", string.Empty) + Constants.CALLOUT_CODE_END;
		}, RegexOptions.Multiline);
		
		result += LocaleManager.Value("ui", "fullChangelog");
		
		result = Tools.FormatText(result);
		
		changelogText.text = result;
		// One scrollbar step per scrollbarSensitivity lines, e.g. 120 lines at 2 give 60 steps.
		scrollbar.numberOfSteps = (int)(result.Split('\n').Length / scrollbarSensitivity);
	}
	
	#endregion
	
	#region Update & Input
	
	private void Update()
	{
		if (ControllerManager.shared.WasPressedByAnyone("Cancel"))
		{
			Back();
		}
	}
	
	#endregion
	
	#region Custom Events
	
	public void CloudDataReceivedEvent(Hashtable data)
	{
		CloudDataType type = (CloudDataType)data["type"];
		// Other cloud data types pass through, and the spinner stays on until release notes
		// arrive.
		if (type == CloudDataType.ReleaseNotes)
		{
			string value = (string)data["value"];
			SetChangelogText(value);
			
			spinner.gameObject.SetActive(false);
		}
	}
	
	#endregion
	
	#region State Controls
	
	public void Back()
	{
		SetNextScene("TitleScene");
	}
	
	#endregion
}
