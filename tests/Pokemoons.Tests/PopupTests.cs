/*
 * Checks the pop-up shown when a Pokemon is put in the ship: a new species plays a sound and
 * prints three HUD lines ending with the dex count, a second new species waits until the first
 * pop-up is done, another of a known species shows nothing and its first shiny shows again. All
 * output is captured through Game.Printed and compared line by line.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Pokemoons.Tests
{
    public class PopupTests
    {
        /// <summary>
        /// Dex number padded to three digits and name in capitals, two spaces apart: dex 25 would
        /// read "#025  PIKACHU".
        /// </summary>
        static string Name(PokemonProp pokemon) => $"#{Game.DexNumber(pokemon):D3}  {pokemon.itemProperties.name.ToUpperInvariant()}";

        [Fact]
        public void ANewSpecies_ShowsThePopUpOnce_TheNextWaitsItsTurn_ANewShinyShowsToo()
        {
            Game.Fresh();
            var landed = Game.LandPokemon();
            PokemonProp first = landed[0];
            // A different species, so both count as new and both get a pop-up.
            PokemonProp second = landed.First(p => p.itemProperties != first.itemProperties);

            string shown = Game.Printed(() =>
            {
                Game.Host.Player.SetItemInElevator(true, true, first);
                Game.Host.Player.SetItemInElevator(true, true, second);
                MonoBehaviour.RunFrame();
                // After one frame only one CanvasGroup exists, so the second pop-up has not
                // started yet.
                Assert.Single(Object.FindObjectsOfType<CanvasGroup>());
                Game.Host.RunFrames();
            });
            Assert.Equal(new[]
            {
                "sound: itemgot at volume 0.8", "HUD: NEW POKEMON", $"HUD: {Name(first)}", "HUD: Pokedex 1/151",
                "sound: itemgot at volume 0.8", "HUD: NEW POKEMON", $"HUD: {Name(second)}", "HUD: Pokedex 2/151"
            }, shown.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
            // Once both have played, no pop-up is left in the scene.
            Assert.Empty(Object.FindObjectsOfType<CanvasGroup>());

            // Another of a species in the dex shows nothing; its first shiny does.
            PokemonProp again = Game.Spawn<PokemonProp>(first.itemProperties);
            Assert.DoesNotContain("HUD", Game.Printed(() => Game.Host.Ship(Game.Number(again))));
            Game.Setting<int>("Shiny", "ShinyChance").Value = 1;
            PokemonProp shiny = Game.Spawn<PokemonProp>(first.itemProperties);
            shown = Game.Printed(() => Game.Host.Ship(Game.Number(shiny)));
            Assert.Contains("HUD: NEW SHINY!", shown);
            Assert.Contains("HUD: Pokedex 2/151", shown);
        }
    }
}
