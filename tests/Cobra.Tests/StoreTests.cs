using System.Linq;
using Assets.Scripts.Lobby.Store;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.UI.MetaTopBar;
using Cobra.Scripts.UI.Store;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Xunit;

namespace Cobra.Tests
{
    // Billing after the login, real-money gem packs through the IAP stand-in, and coins, chests and
    // special offers bought with gems or coins from the store screen.
    public class StoreTests : LobbyTest
    {
        private static PlayerData Balance => PlayerMetaStateClientManager.ClientInstance.PlayerData;

        public StoreTests()
        {
            UnityPurchasing.TestReset();
        }

        private StoreScreenView OpenStore()
        {
            EnterLobby();
            PressTopBar(MetaScreenType.Store);
            return Object.FindObjectOfType<StoreScreenView>();
        }

        [Fact]
        public void BillingStartsAfterTheLoginWithItsGemPacks()
        {
            EnterLobby();

            Assert.True(StoreManager.IsBillingEngineSuccessfullyInitialized);
            Assert.Equal(new[] { "gems_1200", "gems_500", "gems_80" },
                StoreManager.BillingManager.AvailableProducts.Select(p => p.ProductId).OrderBy(id => id));
        }

        [Fact]
        public void CoinsBoughtWithGemsAfterTheConfirmPopup()
        {
            var store = OpenStore();
            store.GetComponentsInChildren<StoreCoinsItemView>()[0].GetComponent<Button>().onClick.Invoke();
            Assert.True(store.ConfirmCoinsPurchasePopup.gameObject.activeSelf);

            PressButton(store.ConfirmCoinsPurchasePopup, "ConfirmButton");
            RunUntil(() => Balance.Cash == 1400, "the coins");

            Assert.Equal(30, Balance.Gems);
            Assert.Equal(1400, (int)Player["PlayerData"]["Cash"]);
            Assert.Equal(30, (int)Player["PlayerData"]["Gems"]);
        }

        [Fact]
        public void NotEnoughGemsShowsItsPopupAndBuysNothing()
        {
            MetaServer.StartingGems = 10;
            var store = OpenStore();
            store.GetComponentsInChildren<StoreCoinsItemView>()[0].GetComponent<Button>().onClick.Invoke();

            Assert.True(store.NotEnoughResourcePopup.gameObject.activeSelf);
            Assert.False(store.ConfirmCoinsPurchasePopup.gameObject.activeSelf);
            EngineLoop.RunFrames(5);
            Assert.DoesNotContain("v1/buy_inner_package", MetaServer.ReceivedPaths);
            Assert.Equal(10, (int)Player["PlayerData"]["Gems"]);
        }

        [Fact]
        public void ChestBoughtWithGemsOpensAtOnce()
        {
            MetaServer.StartingGems = 100;
            var store = OpenStore();
            store.GetComponentsInChildren<StoreChestItemView>()[0].GetComponent<Button>().onClick.Invoke();
            Assert.True(store.GetChestPopup.gameObject.activeSelf);
            RunUntil(() => Field<bool>(store.GetChestPopup, "<IsInputEnabled>k__BackingField"), "the chest's details");

            PressButton(store.GetChestPopup, "ConfirmButton");
            RunUntil(() => Balance.Cash > 1000, "the chest bought and opened: its coins");

            Assert.Equal((int)Player["PlayerData"]["Gems"], Balance.Gems);
            Assert.True(Balance.Gems < 100 - 60 + 10); // its price, less the chest's own gems
            RunUntil(() => MonoSingleton<ChestUnlockUi>.instance != null && MonoSingleton<ChestUnlockUi>.instance.gameObject.activeInHierarchy, "the chest opening screen");
        }

        [Fact]
        public void SpecialOfferBoughtWithCoinsAddsItsCards()
        {
            var store = OpenStore();
            var offer = store.GetComponentsInChildren<StoreAbilityItemView>()[0];
            var ability = Field<BaseStoreItemModel>(offer, "<Model>k__BackingField").Id.Substring("offer_".Length);
            int cards = (int)Player["Items"].Single(i => (string)i["Id"] == ability)["Amount"];

            offer.GetComponent<Button>().onClick.Invoke();
            RunUntil(() => Balance.Cash == 800, "the offer bought");

            Assert.Equal(cards + 10, (int)Player["Items"].Single(i => (string)i["Id"] == ability)["Amount"]);
            Assert.Equal(800, (int)Player["PlayerData"]["Cash"]);
        }

        [Fact]
        public void SpecialOffersTimerEndBringsTheNextOffers()
        {
            MetaServer.SpecialOffersSeconds = 2;
            EnterLobby();
            SceneManager.LoadScene(Scenes.Store, LoadSceneMode.Additive); // the shop's scene (SceneLayer.Shop), with the lobby
            EngineLoop.RunFrames(2);
            var store = MonoSingleton<StoreUiManager>.instance;
            var offers = Field<System.Collections.IList>(store, "_specialOfferStoreButtonList").Cast<Object>().ToList();
            Assert.Equal(3, offers.Count);

            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/reprocess_special_offer_packages"), "the timer's end asking for the next offers");
            RunUntil(() => offers.All(offer => offer == null), "the offers replaced");

            Assert.Equal(3, Field<System.Collections.IList>(store, "_specialOfferStoreButtonList").Count);
            Assert.True(Field<Text>(Field<SpecialOfferTimer>(store, "_specialOfferTimer"), "_text").enabled); // counting down to the next ones
        }

        // A declined purchase has no receipt: the game shows its redeem error and grants nothing; with no transaction of
        // the store's to name, it cancels none.
        [Fact]
        public void UnpaidGemPackShowsTheErrorAndGrantsNothing()
        {
            var store = OpenStore();
            store.GetComponentsInChildren<StoreGemsItemView>()[0].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => ShownPopup == "RedeemPackageError", "the redeem error popup");
            EngineLoop.RunFrames(5);

            Assert.Contains("v1/start_transaction", MetaServer.ReceivedPaths);
            Assert.DoesNotContain("v1/process_transaction", MetaServer.ReceivedPaths);
            Assert.DoesNotContain("v1/cancel_transaction", MetaServer.ReceivedPaths);
            Assert.Equal(50, Balance.Gems);
            Assert.Equal(50, (int)Player["PlayerData"]["Gems"]);
            Assert.False(StoreManager.IsIapTransactionInProgress);
        }

        [Fact]
        public void PaidGemPackIsVerifiedByTheMetaServerAndGrantedOnce()
        {
            UnityPurchasing.TestSetStorePays(true);
            var store = OpenStore();
            store.GetComponentsInChildren<StoreGemsItemView>()[0].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => Balance.Gems == 130, "the gems");
            EngineLoop.RunFrames(10);

            Assert.Equal(130, (int)Player["PlayerData"]["Gems"]);
            Assert.Equal(1, MetaServer.ReceivedPaths.Count(p => p == "v1/process_transaction"));
            Assert.False(StoreManager.IsIapTransactionInProgress);
        }
        // The game started again in a new process: a fresh engine and game statics (the billing set up again); the store
        // keeps its unfinished orders.
        private void Relaunch()
        {
            EngineLoop.Reset();
            FreshGameStatics();
            EnterLobby();
        }

        [Fact]
        public void PaidGemPackLeftUnprocessedIsRestoredAtTheNextLaunchAndGrantedOnce()
        {
            UnityPurchasing.TestSetStorePays(true);
            var store = OpenStore();
            MetaServer.Unavailable.UnionWith(new[] { "v1/process_transaction", "v1/cancel_transaction" }); // in trouble once the store took payment
            store.GetComponentsInChildren<StoreGemsItemView>()[0].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/cancel_transaction") && !StoreManager.IsIapTransactionInProgress, "the purchase given up");
            Assert.Equal(50, (int)Player["PlayerData"]["Gems"]);

            MetaServer.Unavailable.Clear();
            Relaunch();
            RunUntil(() => Balance.Gems == 130, "the restored purchase's gems");
            EngineLoop.RunFrames(10);

            Assert.Equal(130, (int)Player["PlayerData"]["Gems"]);
            Assert.Equal(1, MetaServer.ReceivedPaths.Count(p => p == "v1/start_transaction"));
        }
    }
}
