/*
 * Fills one row of a present list from a PresentData: the type, a shortened message, the time
 * remaining, and the received state. It also hooks the row into the enclosing scroll view so
 * dragging the row scrolls the list. Assigning Present runs the whole update, and the confirm
 * button passes this frame to ButtonEvent.
 */
using System;
using UnityEngine;
using Obnedor;
using MiniJSON;

namespace Obnedor
{
    public class PresentListFrame : MonoBehaviour
    {
        [SerializeField]
        private UILabel typeLabel;
        [SerializeField]
        private UILabel subjectLabel;
        [SerializeField]
        private UILabel dateLabel;
        [SerializeField]
        private UILabel newLabel;
        [SerializeField]
        private UILabel receivedLabel;
        private PresentList.PresentData present;
        private const int MAX_SUBJECT_LENGTH = 12 ;
        public PresentList.PresentData Present
        {
            get { return present; }
            set
            {
                present = value;
                UpdateView();
            }
        }
        public Action<PresentListFrame> ButtonEvent { get; set; }

        private void UpdateView()
        {
            // The type label shows the subject, while the subject label shows the message.
            typeLabel.text = Present.subject;
            subjectLabel.text = GetSubjectText();
            // Default text for presents that have no end time.
            dateLabel.text = Localization.Get("indefinite");

            if (!string.IsNullOrEmpty(Present.endTime))
            {
                // The end time must be a yyyyMMddHHmmss string; any other format throws. The span
                // runs from the server's current time to the end.
                DateTime now = CommonManager.GetInstance().CurrentTimeManager.DateTime;
                DateTime endPresentTime = System.DateTime.ParseExact(Present.endTime, "yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                TimeSpan remainingPresentTime = endPresentTime - now;
                // Remaining days round up: 1.2 days shows 2, and a present ending 3 hours from now
                // shows 1.
                dateLabel.text = string.Format(Localization.Get("remaining_day"), Mathf.Ceil((float)remainingPresentTime.TotalDays));
            }

            // Only an isReceived of 1 switches the row to the received state; any other value
            // leaves the labels as they are.
            if (Present.isReceived == 1)
            {
                OnReceiveDisplay();
            }
            SetScrollView();
        }

        private string GetSubjectText()
        {
            string subject = Present.message;
            // Messages longer than 12 characters keep their first 12 plus an ellipsis, so a
            // 20-character message shows 15 characters.
            if (subject.Length > MAX_SUBJECT_LENGTH)
            {
                subject = string.Format("{0}...", subject.Substring(0, MAX_SUBJECT_LENGTH));
            }
            return subject;
        }

        public void OnReceiveDisplay()
        {
            newLabel.gameObject.SetActive(false);
            receivedLabel.gameObject.SetActive(true);
        }

        private void SetScrollView()
        {
            UIDragScrollView dragScroll = GetComponent<UIDragScrollView>();
            UIScrollView scroll = NGUITools.FindInParents<UIScrollView>(gameObject);
            // Links the row to the nearest parent scroll view found when the row updates.
            dragScroll.scrollView = scroll;
        }

        private void OnClickConfirmButton()
        {
            if (ButtonEvent != null)
            {
                ButtonEvent(this);
            }
        }
    }
}
