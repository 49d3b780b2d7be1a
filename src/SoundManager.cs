/*
 * Plays background music by the Music setting and lets short sound effects interrupt it, then
 * resumes. PlayMusic starts the Theme intro, the song library, or silence. The ActiveSongChanged
 * handler, subscribed in the constructor, moves to the next state when a song stops. Theme goes
 * from intro to a looping track, and library playback and effects resume through
 * PlayMusicAccordingToSettings. currentSongState, libraryIndex and ignoreOneStop carry the state
 * between these calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
    public class SoundManager
    {
        public SoundManager(GameSettings settings, ContentLoader contentLoader)
        {
            this.settings = settings;
            this.contentLoader = contentLoader;

            MediaPlayer.ActiveSongChanged += new EventHandler<EventArgs>(ActiveSongChangedHandler);
        }

        private GameSettings settings;
        private ContentLoader contentLoader;
        /// <summary>
        /// Tells the song-change handler what to play after the current song ends.
        /// </summary>
        private SongState currentSongState;

        public void PlayMusic()
        {
            PlayMusicAccordingToSettings();
        }

        enum SongState
        {
            SongEffect,
            Intro,
            Loop,
            Library
        }

        private void PlayMusicAccordingToSettings()
        {
            switch (settings.Music)
            {
                case Quaronix.Flex.GameModes.Music.Off:
                    MediaPlayer.Pause();
                    // Forgetting the library position makes a later Library start load the library
                    // again from the beginning.
                    libraryIndex = null;
                    break;
                case Quaronix.Flex.GameModes.Music.Theme:
                    libraryIndex = null;
                    currentSongState = SongState.Intro;
                    MediaPlayer.Volume = 0.1f;
                    MediaPlayer.Play(contentLoader.BackgroundMusic);
                    break;
                case Quaronix.Flex.GameModes.Music.Library:
                    currentSongState = SongState.Library;
                    // A null index means the library hasn't been loaded or should start over; a
                    // saved index comes from InterjectSongEffect and resumes that song.
                    if (libraryIndex == null)
                    {
                        MediaLibrary library = new MediaLibrary();
                        librarySongs = library.Songs;
                        libraryIndex = 0;
                        if (librarySongs != null && librarySongs.Count > 0)
                        {
                            MediaPlayer.Volume = 1.0f;
                            MediaPlayer.Play(librarySongs);
                        }
                        else
                        {
                            // An empty or missing library leaves the player paused.
                            MediaPlayer.Pause();
                        }
                    }
                    else
                    {
                        MediaPlayer.Volume = 1.0f;
                        MediaPlayer.Play(librarySongs, libraryIndex.Value);
                    }
                    break;
                default:
                    throw new NotSupportedException("StartMusic can't handle this music type: " + settings.Music);
            }
        }

        private bool ignoreOneStop = false;

        private void ActiveSongChangedHandler(Object sender, EventArgs e)
        {
            // get information about the song we just ended.
            try
            {
                TimeSpan oldPosition = MediaPlayer.PlayPosition;
                MediaState oldState = MediaPlayer.State;
                // Only a stopped player counts as a song ending; any other change also clears a
                // pending ignore.
                if (oldState != MediaState.Stopped)
                {
                    ignoreOneStop = false;
                    return;
                }
                // Skips the one stop flagged by InterjectSongEffect.
                if (ignoreOneStop)
                {
                    ignoreOneStop = false;
                    return;
                }
                // Stops under one second into a song, other than exactly at zero, are not treated
                // as an ending.
                if (oldPosition < TimeSpan.FromSeconds(1) && oldPosition > TimeSpan.Zero)
                {
                    return;
                }
                switch (currentSongState)
                {
                    case SongState.SongEffect:
                        // After an effect, PlayMusic resumes the chosen music; library playback
                        // picks up at the saved index.
                        PlayMusic();
                        break;
                    case SongState.Intro:
                        ChangeToLoopMusic();
                        break;
                    case SongState.Loop:
                    case SongState.Library:
                        // When a loop or library track ends, the index is cleared so the library
                        // is reloaded and played from the start.
                        libraryIndex = null;
                        PlayMusicAccordingToSettings();
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private void ChangeToLoopMusic()
        {
            // The loop track repeats on its own and plays at half the intro's volume.
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 0.05f;
            currentSongState = SongState.Loop;
            MediaPlayer.Play(contentLoader.BackgroundMusicLoop);
        }

        private int? libraryIndex = null;
        private SongCollection librarySongs;

        public void InterjectSongEffect(Song songToInterject)
        {
            // With sound effects off, the music keeps playing untouched.
            if (!settings.SoundEffects)
            {
                return;
            }
            // Saves the queue position so the library can resume where it was after the effect. A
            // second effect keeps the position saved by the first.
            if (currentSongState != SongState.SongEffect)
            {
                libraryIndex = MediaPlayer.Queue.ActiveSongIndex;
            }
            currentSongState = SongState.SongEffect;
            MediaPlayer.IsRepeating = false;
            MediaPlayer.Volume = 1.0f;
            // Set before Play so the handler skips one stop instead of taking it as the end of the
            // effect.
            ignoreOneStop = true;
            MediaPlayer.Play(songToInterject);
        }
    }
}
