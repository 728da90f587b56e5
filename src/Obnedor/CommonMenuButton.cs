/*
 * Opens the common menu by instantiating its Resources prefab under the shared popup root when
 * this button is clicked.
 */
using UnityEngine;

namespace Obnedor
{
    public class CommonMenuButton : MonoBehaviour
    {
        private const string PREFAB_PATH = "Prefabs/UI/ViewParts/CommonMenu";

        private void OnClickButton()
        {
            OpenMenu();
        }

        private void OpenMenu()
        {
            CommonManager commonManager = CommonManager.GetInstance();
            ObnedorTools.CreateFromResourcePrefabInParent(PREFAB_PATH, commonManager.popupRoot.gameObject);
        }
    }
}
