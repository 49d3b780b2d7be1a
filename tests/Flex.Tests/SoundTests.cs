/*
 * Checks sound effects and music through the game's Sound and Content objects. Effects are
 * captured with EffectsPlayed around a key press or a whole game. Music is read from MediaPlayer;
 * some checks wait outside Run, in SongAfter, while the queued song changes on its own.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Quaronix.Flex.GameModes;
using Xunit;

namespace Quaronix.Flex.Tests
{
    public class SoundTests : GameTest
    {
        public SoundTests(GameFixture fixture) : base(fixture) { }

        /// <summary>
        /// Builds a 2 by 4 game of vertical dominoes with MaximumDropPieces at 0 and the given
        /// effects switch. In the first test, this game runs until the lose effect plays.
        /// </summary>
        private static GameSettings Game(bool soundEffects, params PositionedPiece[] startPieces)
        {
            GameSettings settings = Small(2, 4, VerticalDomino, startPieces);
            settings.MaximumDropPieces = 0;
            settings.SoundEffects = soundEffects;
            return settings;
        }

        /// <summary>
        /// Waits, off the game's thread, while the music plays on.
        /// </summary>
        private Song SongAfter(Func<bool> done)
        {
            // Polls every 50 ms for at most 100 tries, about five seconds. It returns the active
            // song even if the condition never became true, so the caller's assertion reports the
            // song actually playing.
            for (int wait = 0; wait < 100 && !done(); wait++)
            {
                Thread.Sleep(50);
            }
            return MediaPlayer.Queue.ActiveSong;
        }

        [Fact]
        public void EffectsPlayOnActionsLandingCompletionsAndLosing()
        {
            Run(() =>
            {
                Play(Game(true, Piece(1, 5, Monomino), Piece(1, 3, Monomino)));
                Frame(20);
                // Tilde is the flip key, and any accepted action plays the action effect.
                Assert.Contains(Content.ActionEffect, EffectsPlayed(() => Press(Keys.OemTilde)));
                var played = EffectsPlayed(() => PlayUntilEnded());
                Assert.Contains(Content.LandingEffect, played);
                Assert.Contains(Content.CompleteEffect, played);
                Assert.Contains(Content.LoseGameEffect, played);
                // After the lost game, the clear music is the active song.
                Assert.Same(Content.ClearMusic, MediaPlayer.Queue.ActiveSong);

                // With effects off, neither a key press nor a full game plays any effect.
                Play(Game(false, Piece(1, 5, Monomino)));
                Assert.Empty(EffectsPlayed(() =>
                {
                    Press(Keys.OemTilde);
                    PlayUntilEnded();
                }));
            });
        }

        [Fact]
        public void MusicGoesFromIntroToLoopAndResumesAfterAnInterjection()
        {
            Run(() =>
            {
                // Music set to Off or Library leaves the player paused. Only Theme starts the
                // intro song.
                App.MenuSettings.Music = Music.Off;
                App.Sound.PlayMusic();
                Assert.Equal(MediaState.Paused, MediaPlayer.State);
                App.MenuSettings.Music = Music.Library;
                App.Sound.PlayMusic();
                Assert.Equal(MediaState.Paused, MediaPlayer.State);

                App.MenuSettings.Music = Music.Theme;
                App.Sound.PlayMusic();
                Assert.Same(Content.BackgroundMusic, MediaPlayer.Queue.ActiveSong);
            });
            // Outside Run, waits for the intro to give way to the loop, which then repeats.
            Assert.Same(Content.BackgroundMusicLoop, SongAfter(() => MediaPlayer.Queue.ActiveSong == Content.BackgroundMusicLoop));
            Assert.True(MediaPlayer.IsRepeating);
            Run(() =>
            {
                // An interjected song plays at once. Afterwards the player returns to the intro
                // song, not the loop.
                App.Sound.InterjectSongEffect(Content.ClearMusic);
                Assert.Same(Content.ClearMusic, MediaPlayer.Queue.ActiveSong);
            });
            Assert.Same(Content.BackgroundMusic, SongAfter(() => MediaPlayer.Queue.ActiveSong == Content.BackgroundMusic));
        }
    }
}
