/*
 * Checks the per-Pokemon counts in DexData, each indexed by dex number minus one: sales at the
 * counter, releases on leaving, and their round trip through the save file. Each test starts from
 * Game.Fresh() and drives the host's actions through Game.Printed.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Pokemoons.Tests
{
    public class CountTests
    {
        const string DexFile = "LCSaveFile1_Pokemoons.es3";

        [Fact]
        public void Selling_CountsEachPokemonOnTheCounter_ShinyApart()
        {
            Game.Fresh();
            PokemonProp pokemon = Game.LandPokemon()[0];
            GrabbableObject plain = Game.Spawn<GrabbableObject>(Game.Level("41 Experimentation").spawnableScrap[0].spawnableItem);
            // With ShinyChance at 1, the next Pokemon spawned should count as shiny: the asserts
            // below find it in SoldShiny.
            Game.Setting<int>("Shiny", "ShinyChance").Value = 1;
            PokemonProp shiny = Game.Spawn<PokemonProp>(pokemon.itemProperties);

            Game.Printed(() => Game.Host.Sell(new[] { Game.Number(pokemon), Game.Number(plain), Game.Number(shiny) }));

            int dex = Game.DexNumber(pokemon) - 1;
            // Sold sums to 1, so neither the shiny one nor the scrap item adds to it.
            Assert.Equal(1, DexData.Sold.Sum());
            Assert.Equal(1, DexData.Sold[dex]);
            Assert.Equal(1, DexData.SoldShiny[dex]);
            Assert.Equal(0, DexData.Released.Sum());
            Assert.False(pokemon.NetworkObject.IsSpawned);
        }

        [Fact]
        public void Leaving_ReleasesThePokemonInTheShip_OnlyWhenEverythingDespawns()
        {
            Game.Fresh();
            var landed = Game.LandPokemon();
            Game.Printed(() => Game.Host.Ship(Game.Number(landed[0])));

            // Leaving with false releases nothing and keeps the shipped Pokemon spawned; only
            // Leave(true) counts it as released.
            Game.Printed(() => Game.Host.Leave(false));
            Assert.Equal(0, DexData.Released.Sum());
            Assert.True(landed[0].NetworkObject.IsSpawned);

            Game.Printed(() => Game.Host.Leave(true));
            Assert.Equal(1, DexData.Released.Sum());
            Assert.Equal(1, DexData.Released[Game.DexNumber(landed[0]) - 1]);
        }

        [Fact]
        public void Saving_WritesTheCounts_ARoundReadsThem_DeletingTheSaveDeletesThem()
        {
            Game.Fresh();
            PokemonProp pokemon = Game.LandPokemon()[0];
            int dex = Game.DexNumber(pokemon) - 1;
            Game.Printed(() => Game.Host.Sell(new[] { Game.Number(pokemon) }));
            // A sale alone writes no file; Save writes one, under the key DexSold.
            Assert.False(File.Exists(DexFile));

            Game.Printed(Game.Host.Save);
            Assert.Equal(1, ES3.Load<int[]>("DexSold", DexFile, null)[dex]);
            DexData.SetCounts(null, null, null, null);
            Game.Printed(Game.Host.StartRound);
            Assert.Equal(1, DexData.Sold[dex]);

            Game.Printed(() => Game.Host.Sell(new[] { Game.Number(Game.Spawn<PokemonProp>(pokemon.itemProperties)) }));
            // After this call the file holds the new total of 2.
            Game.Host.Saves.ResetSavedGameValues();
            Assert.Equal(2, ES3.Load<int[]>("DexSold", DexFile, null)[dex]);

            Game.Printed(Game.Host.Delete);
            Assert.False(File.Exists(DexFile));
            Game.Printed(Game.Host.StartRound);
            Assert.Equal(0, DexData.Sold.Sum());
        }
    }
}
