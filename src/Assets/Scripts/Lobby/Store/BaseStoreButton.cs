/*
 * A store button that shows one package. Setup must run first: it keeps the package and builds the
 * title from the package's items. Subclasses set the price text through SetPrice and supply the
 * purchase through Purchase, which OnClicked simply forwards to.
 */
using System.Text;
using Assets.Scripts.Networking.Meta.Objects.Store;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    public abstract class BaseStoreButton<TStorePackageData> : MonoBehaviour where TStorePackageData : BaseStorePackageData
    {
        #region Inspector members

        [SerializeField] private Text _titleText;
        [SerializeField] private Text _priceText;

        #endregion

        private const string ITEM_DISPLAY_NAME_FORMAT = "{0} \n Amount: {1} \n Type: {2}";

        /// <summary>
        /// Null until Setup runs, so a subclass's Purchase reads a null package if it is clicked
        /// before Setup.
        /// </summary>
        private TStorePackageData _baseStorePackageData;

        public TStorePackageData BaseStorePackageData
        {
            get { return _baseStorePackageData; }
        }

        public void OnClicked()
        {
            Purchase();
        }

        protected abstract void Purchase();

        public void SetPrice(string price)
        {
            _priceText.text = price;
        }

        public virtual void Setup(TStorePackageData baseStorePackageData)
        {
            _baseStorePackageData = baseStorePackageData;
            
            StringBuilder titleSb = new StringBuilder();
            foreach (BasePackageContentData itemData in baseStorePackageData.Items)
            {
                // Each item adds a three-line block, e.g. name Gold and amount 100 give "Gold \n
                // Amount: 100 \n Type: " plus its type. No separator is added between blocks.
                titleSb.AppendFormat(ITEM_DISPLAY_NAME_FORMAT, itemData.Name, itemData.Amount, itemData.Type);
            }
            _titleText.text = titleSb.ToString();
        }
    }
}
