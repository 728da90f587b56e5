/*
 * Marks the end of the start direction: hiding the child named "Background" also sets
 * IsEnabledClick. Until then IsEnabledClick stays false and the title's skip click is ignored.
 */
using UnityEngine;

namespace Obnedor
{
    /// <summary>
    /// タイトルホーム画面の起動演出用オブジェクト
    /// </summary>
    public class TitleStartDirecting : MonoBehaviour
    {
        public bool IsEnabledClick { get; private set; }

        /// <summary>
        /// 背景部分をオフにする
        /// </summary>
        public void HideBackgrond()
        {
            transform.FindChild("Background").gameObject.SetActive(false);
            IsEnabledClick = true;
        }
    }
}
