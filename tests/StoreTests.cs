/*
 * Tests the power-up store, flash-sale promos and chapter star rewards in a running game, checking
 * the inventory, the dust balance and the window stack. Wands reads the count of the WishMagicTile
 * power-up that the store pages sell. FlashSale writes a one-promo store file, points PromoConfig
 * at it, reloads the promos and returns the flash sale. It then restores the setting and deletes
 * the file, so the loaded promos stay as that file set them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The store and its purchases, the promos and the chapter star rewards.</summary>
public class StoreTests
{
    private static int Wands()
    {
        return PowerupManager.Instance.GetPowerupCount(Powerup.Types.WishMagicTile);
    }

    [Fact]
    public void ADustPurchaseAddsItsItemsAndTakesItsPrice()
    {
        // The store is opened from inside level 1.
        Play.StartLevel(Play.NewSaveFolder(), 1);
        Singleton<UIManager>.Instance.ShowPowerUpStoreMenu(null, Powerup.Types.WishMagicTile);
        HeadlessPlayer.Seconds(1f);
        // The first pack costs 30 dust: with none, the dust window opens instead.
        Play.Tap("store_buttons0");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal(new[] { "PurchaseDust", "StorePowerUpMenu" }, Play.Windows());
        Play.Tap("closeButton");
        HeadlessPlayer.Seconds(1f);

        UserData.Instance.AddFairyDust(100);
        Play.Tap("store_buttons0");
        HeadlessPlayer.Seconds(1f);
        // With 100 dust, the first pack costs 30, leaving 100 - 30 = 70, and the test expects 2
        // wands.
        Assert.Equal(2, Wands());
        Assert.Equal(70, UserData.Instance.GetFairyDust());
        // The power-up store closes once the power-up is owned.
        Assert.Equal(new[] { "UITimedMessage" }, Play.Windows());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void AMoneyPurchaseThroughTheBillingStandInGrantsNothing()
    {
        Play.StartLevel(Play.NewSaveFolder(), 1);
        UserData.Instance.AddFairyDust(100);
        Singleton<UIManager>.Instance.ShowPowerUpStoreMenu(null, Powerup.Types.WishMagicTile);
        HeadlessPlayer.Seconds(1f);
        // The fourth pack has no dust price: it is paid through the store's billing.
        Play.Tap("store_buttons3");
        HeadlessPlayer.Seconds(1f);
        Assert.Equal("UITimedMessage", Play.Windows()[0]);
        Assert.Contains("available right now", Play.Top<UITimedMessage>().messageText.text);
        Assert.Equal(0, Wands());
        Assert.Equal(100, UserData.Instance.GetFairyDust());
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    /// <summary>The flash sale of a store file whose only promo runs from start to end.</summary>
    private static PromoEntry FlashSale(DateTime start, DateTime end)
    {
        // A GUID in the name gives each call its own file and settings path.
        string name = "store-" + Guid.NewGuid().ToString("N");
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Settings", name + ".xml");
        // The times use the sortable "s" format, such as 2026-01-02T03:04:05, and the promo is
        // marked active and not paid with dust.
        File.WriteAllText(file, "<store><promos><promo sale_title='FLASH_SALE' percentage='30' level='0' tab='bundles' active='true' not_dust='true' start_time='"
            + start.ToString("s") + "' end_time='" + end.ToString("s") + "' product='promoflashsale'/></promos></store>");
        // The old location is restored and the file deleted in finally, even if the refresh
        // throws.
        string shipped = PromoConfig.FileLocation;
        PromoConfig.FileLocation = "Settings/" + name;
        try
        {
            // RefreshPromos reads the file at the current FileLocation, so it must run before the
            // finally block restores the setting.
            PromoManager.Instance.RefreshPromos();
            return PromoManager.Instance.GetFlashSalePromo();
        }
        finally
        {
            PromoConfig.FileLocation = shipped;
            File.Delete(file);
        }
    }

    [Fact]
    public void APromoShowsOnlyInsideItsTimeWindow()
    {
        Play.Start(Play.NewSaveFolder());
        Play.PassFirstRun();
        UserData.Instance.SetStoreTutorial1(true);
        DateTime now = DateTime.Now;
        // A window starting in an hour and one that ended an hour ago both give null. Only the one
        // around now gives a promo.
        Assert.Null(FlashSale(now.AddHours(1), now.AddHours(2)));
        Assert.Null(FlashSale(now.AddHours(-2), now.AddHours(-1)));
        Assert.NotNull(FlashSale(now.AddHours(-1), now.AddHours(1)));

        // The last FlashSale call left the current promo loaded, and this window shows it.
        Singleton<UIManager>.Instance.ShowWindow<DynamicSale>(null);
        HeadlessPlayer.Seconds(1f);
        Assert.Equal("Flash sale!", Play.Top<DynamicSale>().topMessage.text);
        Play.Tap("defaultButton");
        HeadlessPlayer.Seconds(1f);
        // Buying the sale goes through billing and gets the same reply as a money pack.
        Assert.Contains("available right now", Play.Top<UITimedMessage>().messageText.text);
        Assert.Equal(0, HeadlessPlayer.ExceptionCount);
    }

    [Fact]
    public void AChaptersStarsGiveTheirRewardOnce()
    {
        string save = Play.NewSaveFolder();
        // Forgetting RewardManager before each Start lets the second half check the reward state
        // read from the save rather than held in memory.
        Play.Forget(typeof(RewardManager));
        Play.Start(save);
        Play.PassFirstRun();
        // Chapter 1 is levels 1-10; its reward wants 20 stars.
        for (int level = 0; level < 10; level++) UserData.Instance.SetLevelStars(level, 2);
        Assert.True(RewardManager.Instance.RewardCheck(1));
        Singleton<UIManager>.Instance.ShowWindow<CouragePinRewards>(null);
        // Ten seconds lets the reward window pay its 20 dust, after which the check reports
        // nothing left to claim.
        HeadlessPlayer.Seconds(10f);
        Assert.Equal(20, UserData.Instance.GetFairyDust());
        Assert.False(RewardManager.Instance.RewardCheck(1));

        Play.Forget(typeof(RewardManager));
        // After a restart on the same save, the claim holds: the check stays false and the dust
        // stays at 20.
        Play.Start(save);
        HeadlessPlayer.Seconds(1f);
        Assert.False(RewardManager.Instance.RewardCheck(1));
        Assert.Equal(20, UserData.Instance.GetFairyDust());
    }
}
