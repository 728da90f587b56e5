/*
 * Shows a running clock. Assigning CurrentTime a valid yyyyMMddHHmmss string sets DateTime and
 * starts ticking. Each frame, Update then advances DateTime by the frame time and writes the short
 * time to the label.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

using UnityEngine;

namespace Obnedor
{
	public class CurrentTimeManager : MonoBehaviour
	{
		[SerializeField]
		UILabel timeLabel;
		
		bool isStart = false;
		
		public string CurrentTime
		{
			set{
				// An invalid value is ignored, which leaves the clock as it was.
				if(IsValidate(value)){
					DateTime = DateTime.ParseExact(value,"yyyyMMddHHmmss",System.Globalization.DateTimeFormatInfo.InvariantInfo);
					isStart = true;
				}
			}
		}
		
		public DateTime DateTime
		{
			get; private set;
		}
		
		void Update()
		{
			if(!isStart)
				return;
			
			// Time.deltaTime is scaled time, so the clock follows Time.timeScale.
			DateTime = DateTime.AddSeconds(Time.deltaTime);
			timeLabel.text = DateTime.ToShortTimeString();
		}
		
		public void SetVisible(bool isVisible)
		{
			timeLabel.gameObject.SetActive( isVisible );
		}
		
		bool IsValidate(string target)
		{
			if(string.IsNullOrEmpty(target))
				return false;
		
			return Regex.IsMatch(target,@"\d{14}");
		}
	}
}
