/*
 * Checks the ShinyChance setting and what a shiny looks and sounds like. The first test gives the
 * Mew prefab a shiny model and a plain model as children, then sees that at chance 1 every spawn
 * is shiny, shows only the shiny model and gets sparkles, and at chance 0 none is. The second test
 * checks that picking up a shiny plays its cry at once and the shiny sound about a second later.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Pokemoons.Tests
{
    public class ShinyTests
    {
        [Fact]
        public void ShinyChance_OneMakesEveryPokemonShiny_ZeroNone()
        {
            Game.Fresh();
            // A prefab with a shiny model shows that model alone when shiny.
            GameObject prefab = Game.Pokemon("Mew").spawnPrefab;
            // Children are added to the prefab itself, so every Mew spawned after this has both
            // models.
            new GameObject(ShinySystem.ShinyModelName).transform.SetParent(prefab.transform);
            new GameObject("Model").transform.SetParent(prefab.transform);
            Game.Setting<int>("Shiny", "ShinyChance").Value = 1;
            Game.Setting<float>("Shiny", "SparkleAmount").Value = 2f;

            Assert.All(Game.LandPokemon(), p => Assert.True(p.IsShiny));
            PokemonProp shiny = Game.Spawn<PokemonProp>(Game.Pokemon("Mew"));
            Assert.True(shiny.transform.Find(ShinySystem.ShinyModelName).gameObject.activeSelf);
            Assert.False(shiny.transform.Find("Model").gameObject.activeSelf);
            // With SparkleAmount 2 the sparkles' emission multiplier comes out as 20.
            Assert.Equal(20f, shiny.transform.Find("Sparkles").GetComponent<ParticleSystem>().emission.rateOverTimeMultiplier);

            Game.Setting<int>("Shiny", "ShinyChance").Value = 0;
            Assert.All(Game.LandPokemon(), p => Assert.False(p.IsShiny));
            PokemonProp plain = Game.Spawn<PokemonProp>(Game.Pokemon("Mew"));
            Assert.False(plain.transform.Find(ShinySystem.ShinyModelName).gameObject.activeSelf);
            Assert.True(plain.transform.Find("Model").gameObject.activeSelf);
            // A plain one gets no Sparkles child at all, not just a stopped one.
            Assert.Null(plain.transform.Find("Sparkles"));
        }

        [Fact]
        public void PickingUpAShiny_PlaysTheCry_ThenTheShinySoundAfterTheDelay()
        {
            Game.Fresh();
            Game.Setting<int>("Shiny", "ShinyChance").Value = 1;
            Game.Setting<float>("Shiny", "ShinySoundDelay").Value = 1f;
            Game.Setting<float>("Shiny", "ShinySoundVolume").Value = 0.7f;
            PokemonProp shiny = Game.LandPokemon()[0];
            // The cry plays at 0.4 whatever ShinySoundVolume is; that setting applies only to the
            // later shiny sound.
            string cry = $"sound: {shiny.itemProperties.name} at volume 0.4";

            Assert.Equal(cry, Game.Printed(shiny.GrabItem).Trim());
            int frames = 0;
            string later = Game.Printed(() =>
            {
                // Frames are counted until RunFrame returns false, so the count measures the delay
                // before the shiny sound.
                while (MonoBehaviour.RunFrame())
                {
                    frames++;
                }
            });
            Assert.Equal("sound: shiny at volume 0.7", later.Trim());
            // A frame is 0.02 s.
            Assert.InRange(frames, 48, 51);

            Game.Setting<int>("Shiny", "ShinyChance").Value = 0;
            PokemonProp plain = Game.LandPokemon()[0];
            Assert.Equal($"sound: {plain.itemProperties.name} at volume 0.4",
                Game.Printed(() => Game.Host.Grab(Game.Number(plain))).Split('\n')[1].Trim());
            // No shiny sound is queued for a plain one: the very first frame has nothing to run.
            Assert.False(MonoBehaviour.RunFrame());
        }
    }
}
