/*
 * Checks that a client's dex counts follow the host's. A second NetworkManager with client ID 1 is
 * made in the same process and swapped in as Singleton to act as the client. Messages move only
 * when CustomMessagingManager.DeliverMessages is called, so each step is run by hand: the client's
 * round start asks, delivery brings the host's answer, and a sale on the host sends the new
 * counts.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Pokemoons.Tests
{
    public class SyncTests
    {
        [Fact]
        public void AClient_GetsTheHostsCounts_WhenItAsks_AndAfterEveryChange()
        {
            Game.Fresh();
            var landed = Game.LandPokemon();
            Game.Printed(() => Game.Host.Sell(new[] { Game.Number(landed[0]) }));
            Game.Printed(Game.Host.Save);
            // Counts after one sale and a save, copied to compare with what the client receives.
            int[] saved = DexData.Sold.ToArray();
            NetworkManager host = Game.Host.Network;
            NetworkManager client = new GameObject("Client").AddComponent<NetworkManager>();
            client.LocalClientId = 1;
            // The host must list client 1 as connected for its messages to reach it.
            host.ConnectedClientsIds.Add(1);
            try
            {
                // The client's round starts with nothing and asks; the host answers on its next tick.
                NetworkManager.Singleton = client;
                Game.Host.Round.Start();
                Assert.Equal(0, DexData.Sold.Sum());
                Assert.True(CustomMessagingManager.DeliverMessages());
                // Called with nulls before delivery, so the counts checked next can come only from
                // the delivered message.
                DexData.SetCounts(null, null, null, null);
                Assert.True(CustomMessagingManager.DeliverMessages());
                Assert.Equal(saved, DexData.Sold);

                // A sale on the host reaches the client.
                NetworkManager.Singleton = host;
                Game.Host.Desk.itemsOnCounter.Add(landed[1]);
                // Selling landed[1] on the server adds a second sale to the first one.
                Game.Host.Desk.SellItemsOnServer();
                int[] now = DexData.Sold.ToArray();
                DexData.SetCounts(null, null, null, null);
                Assert.True(CustomMessagingManager.DeliverMessages());
                Assert.Equal(now, DexData.Sold);
                Assert.Equal(2, now.Sum());
            }
            finally
            {
                // Restored even on failure, so later tests see the host alone.
                NetworkManager.Singleton = host;
                host.ConnectedClientsIds.Remove(1);
            }
        }
    }
}
