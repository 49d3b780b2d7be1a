/*
 * Builds and runs the game's title screen: a row of demonstration boards above a navigable menu
 * tree. LoadContent stores the drawing targets, builds the boards with SetupTitle and subscribes
 * Reset to the loader's StorageReady event. Reset builds the whole menu tree (options, tutorials,
 * help, controls, credits) into the mainMenu navigator, so mainMenu stays unset until that event
 * has fired. Input reaches the navigator through ProcessActions and ProcessCartesian, which return
 * a GameMode to the caller. Menu item delegates report their choice by writing menuActionMode,
 * which ChangeValue clears before each value change and reads back afterwards. Update and
 * DrawTitle drive the boards each frame, and DrawOptions draws the menu in the area below the logo
 * portion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quaronix.Flex.GameModes;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using static Quaronix.Flex.GameModes.SaveLoadSettings;
using Quaronix.Flex.Levels;

namespace Quaronix.Flex.Menu
{
    /// <summary>
    /// The first screen you see when you start the game.
    /// 
    /// This is composed of:
    /// - The Logo bit
    /// - The menu itself
    /// - Static text around the menu.
    /// </summary>
    public class GameMenu : Controllable, IGameMenu
    {
        #region Constants
        /// <summary>
        /// Category labels passed as the first argument of each menu item, so every item in one
        /// submenu shares the same label.
        /// </summary>
        const string mainMenuText = "Main Menu";
        const string helpMenuText = "Help";
        const string tutorialMenuText = "Tutorials";
        /// <summary>
        /// Used only for the entries inside the Version History submenu.
        /// </summary>
        const string versionMenuText = "Versions";
        #endregion

        #region Properties and Fields
        /// <summary>
        /// Filled once by SetupTitle and never rebuilt, unlike the menu tree, which Reset rebuilds
        /// on every StorageReady event.
        /// </summary>
        List<Board> menuBoardList;

        /// <summary>
        /// Assigned in LoadContent. SetupTitle, Reset, the buffer properties and the draw methods
        /// all read these three fields, so none of those can run before LoadContent.
        /// </summary>
        Rectangle displayArea;
        SpriteBatch spriteBatch;
        ContentLoader contentLoader;

        /// <summary>
        /// This is where most of the menu logic happens.
        /// </summary>
        MenuNavigator mainMenu;
        
        /// <summary>
        /// The current mode (as decided by this game screen)
        /// This is reset to NoAction on each Action (Controllable Input event)
        /// </summary>
        GameMode menuActionMode;

        /// <summary>
        /// Margins scale with the loader's UiScale and are truncated to whole pixels; for example,
        /// a UiScale of 1.5 gives 55 * 1.5 = 82.5, which becomes 82. The value is recomputed on
        /// each read, so a UiScale change takes effect on the next draw.
        /// </summary>
        int CenterDividerBuffer => (int)(55f * contentLoader.UiScale);
        int BottomBuffer => (int)(55f * contentLoader.UiScale);

        /// <summary>
        /// Only read inside Reset, where it is passed to AutoSettingsMenu. It must therefore be
        /// assigned before the StorageReady event fires, or that options menu is built with
        /// whatever value the property holds at that moment.
        /// </summary>
        public Dictionary<string, Action<object>> SettingsEvents { private get; set; }

        /// <summary>
        /// Read inside Reset for the tutorials menu and the diagnostics item. Like SettingsEvents,
        /// it has to be set before storage becomes ready for those items to get it.
        /// </summary>
        public FlexGame Game { private get; set; }

        #endregion

        #region General Methods

        /// <summary>
        /// The loader calls Reset again each time it raises StorageReady. Each call replaces
        /// mainMenu with a new navigator, so any position the user had in the menu is lost.
        /// </summary>
        public void LoadContent(SpriteBatch spriteBatch, Rectangle displayArea, ContentLoader contentLoader)
        {
            // Reset reads the contentLoader field, not this method's parameter. The field
            // assignments below must therefore already be in place when the event is raised.
            contentLoader.StorageReady += new Action<Storage>(
                delegate(Storage storage)
                {
                    this.Reset(storage);
                }
            );
            this.displayArea = displayArea;
            this.spriteBatch = spriteBatch;
            this.contentLoader = contentLoader;

            // Runs last because it needs displayArea, spriteBatch and contentLoader, which are all
            // assigned just above.
            SetupTitle();
        }

        /// <summary>
        /// Builds every menu object from scratch against the given storage and then replaces
        /// mainMenu. Nothing from an earlier call is reused, apart from the Game and SettingsEvents
        /// values it reads.
        /// </summary>
        public void Reset(Storage storage)
        {
            // Credits body text. Further down it is joined with specialThanks under a heading to
            // form the single Credits page.
            string flexArt =
                "For the art, I'm quite grateful for Ellis Varden who saw my old block images, laughed at them, then provided me " +
                "with the beautiful block images currently in the game. Later, when I told him of my dream for the glue art, he " +
                "quickly whipped up the nice glue texture, and provided it." + Environment.NewLine + Environment.NewLine +
                "The Flex theme song, was written especially for Flex by my brother Tobin Hartwell." + Environment.NewLine + Environment.NewLine +
                "All sound effects in the game were downloaded from pdsounds.org a public domain sounds site." + Environment.NewLine + Environment.NewLine +
                "The Hallelujah chorus (played during certain 'achievements'), was downloaded from wikisource, and is a public domain " +
                "recording by Edison recorded in May 1916. (one of the very first recordings ever actually) " + Environment.NewLine + Environment.NewLine +
                "I used some code from xnadevelopment.com to display the controller and button images, though I tweaked the code to make " +
                "them work (better) for my particular needs." + Environment.NewLine +
                "On the controller image code I:" + Environment.NewLine +
                "* Allowed changing of the screen size" + Environment.NewLine +
                "* Allowed changing of the text, background colors, and font" + Environment.NewLine +
                "* Tweaked positioning of lines and text to make it fit on various screen resolutions" + Environment.NewLine +
                "On the button code I:" + Environment.NewLine +
                "* Allowed newlines in the text" + Environment.NewLine +
                "* Allowed button resizing so buttons could better fit within a line" + Environment.NewLine +
                "* Allowed no space between buttons" + Environment.NewLine +
                "* Allowed just spaces between buttons in all cases (which actually made the code simpler overall)" + Environment.NewLine +
                "* Allowed a variable font size" + Environment.NewLine +
                "* In other words, it's almost entirely been rewritten. " + Environment.NewLine +
                "In the end, I've had to change a lot of his code, it only really worked in very limited circumstances. Did it save me " +
                "some time? Probably, which is why he gets a mentioning. Did it cause me substantial frustration? " +
                "Yes. He knows XNA to some degree, but the tools were not made very flexible." + Environment.NewLine + Environment.NewLine +
                "The images of the buttons, and the controllers are provided by Microsoft." + Environment.NewLine + Environment.NewLine +
                "Everything else was created by VallaRex Alvifen" + Environment.NewLine +
                "I tried to make everything with free tools. I started early development on Visual Studio C# 2005 Express edition, then " +
                "later migrated to C# 2008 Express where most of the core engine work was done (from the initial release to version 1.7a), then migrated again to VS 2010 Express in January of 2011, where the rest of the work to present was done (1.7b to present).";
            // Appended after the "Special Thanks" heading in the Credits text item of the main
            // menu.
            string specialThanks =
                "I'd like to thank, first and foremost, my wife. Who has not only put up with my working on this game, but has encouraged " +
                "me to do so. I love her and thank her for all she does. She also plays the game more than anyone else (I think so at least), " +
                "and I love it when she plays, so she's my target market. She's provided an enormous amount of feedback and has improved the game substantially." + Environment.NewLine + Environment.NewLine +
                "I'd also like to thank Corwin Ashdale. I think of him as a mentor of sorts. When he showed me (and others attending the 'lecture') " +
                "that he could create Pong in an hour in XNA, it gave me the motivation to get started on this game, and he's provided valuable feedback. " + Environment.NewLine + Environment.NewLine +
                "And I'd like to thank Brindel for teaching me an important principle in indie game development: Make the game playable early. That way, " +
                "you can play it, and you find the features that are most important to add, because you want to have those. This one principle has has " +
                "helped me keep going more than any other, because I want it to be fun." + Environment.NewLine + Environment.NewLine +
                "Additional very helpful testers:" + Environment.NewLine +
                "My mother" + Environment.NewLine +
                "Tessaroo" + Environment.NewLine +
                "Orrin" + Environment.NewLine +
                "Pallowisp suggested the first implemented achievement for the game: That the game notify you when you clear the whole board, and play a fanfare." + Environment.NewLine +
                "Hal Emberly suggested Alleytris mode (tetrominoes, board width 4) from a game he wrote previously.";

            // This instance and keyboardControls are each placed in two menus, the help menu and
            // the controls menu, so activating either entry runs the same delegate. The delegate
            // only records the mode. ChangeValue then returns it so ProcessActions can pass it on.
            TextAction gameControls = new TextAction(helpMenuText, "Gamepad Controls",
                delegate()
                {
                    this.menuActionMode = GameMode.Help;
                },
            "Shows information about the gamepad controls.", string.Empty);
            
            // Sets KeyboardHelp, the same mode ProcessActions returns directly for
            // GameAction.Help.
            TextAction keyboardControls = new TextAction(helpMenuText, "Keyboard Controls",
                delegate()
                {
                    menuActionMode = GameMode.KeyboardHelp;
                },
            "Shows information about the keyboard controls.", string.Empty);

            // The Options submenu joins four menus in this order: load, static, save and auto
            // settings. All four work on the same App.Instance.MenuSettings object. The load and
            // save menus also get the storage handed to Reset, which is why the tree can only be
            // built once storage is ready.
            MenuCombiner control = new MenuCombiner(
                new LoadFileSettings(App.Instance.MenuSettings, storage),
                new StaticSettings(App.Instance.MenuSettings),
                new SaveFileSettings(App.Instance.MenuSettings, storage),
                new AutoSettingsMenu(App.Instance.MenuSettings, SettingsEvents)
                );

            // Built from the Game property, the shared menu settings and the loader field, so all
            // three must be in place when Reset runs.
            IMenu tutorialMenu = Tutorials.Menu(Game, App.Instance.MenuSettings, contentLoader);

            // The help submenu holds the two control entries, several text-only pages, a nested
            // version-history menu, a diagnostics item and an about page. The diagnostics item
            // starts a game from its own new GameSettings with Diagnostics switched on, instead of
            // using the shared menu settings.
            MenuCombiner help = new MenuCombiner(new ManualMenu(new IMenuItem[]{
                        gameControls,
                        keyboardControls,
                    new TextNoAction(helpMenuText, "General", 
                        "Welcome to Flex!" + Environment.NewLine + 
                        "The flexible piece dropping game." + Environment.NewLine + 
                        "http://flex-game.example/" + Environment.NewLine + Environment.NewLine +
                        "Flex is all about options. Hopefully, there's something here that will interest you. If the game is too hard " +
                        "or too easy, change the settings. If you wish there was a different setting, let me know, and I'll see if I can add it in a " +
                        "future version. The current options, and what they mean are listed below."),
                    new TextNoAction(helpMenuText, "F.A.Q.", 
                        "Q: What are the Easter eggs?" + Environment.NewLine +
                        "A: Easter eggs are undocumented features in a program. If I told you what they were, they'd " +
                        "be documented and therefore they wouldn't be Easter eggs anymore. I will give you some hints though. " +
                        "Some of them have to do with certain holidays, and some of them have to do undefined situations " +
                        "revolving around inconsistent Flex options. Not all option combinations make sense. Some of the ones " + 
                        "that don't make sense have special Easter eggs around them. Other than that, good luck finding them!" + Environment.NewLine +
                        "     " + Environment.NewLine +
                        "Q: What does the white stuff mean on the pieces?" + Environment.NewLine +
                        "A: While a piece is falling, it has a white dot somewhere. That represents the axis of rotation. All blocks will rotate around that location. After a piece has landed, the white represents how the piece will move when a completion is made. For more information see the options themselves." + Environment.NewLine +
                        "     " + Environment.NewLine +
                        "Q: When I get a complete, the pieces aren't falling like I'm expecting them to fall / like game <X> makes them fall. Where do I report this bug?" + Environment.NewLine +
                        "A: That is probably not a bug. The game supports different fall styles. See the Fall Styles options. If you don't like the way it works, change the fall style and you may like a different one better. That's the beauty of Flex, the game can be suited to each person's playstyle." + Environment.NewLine + Environment.NewLine + 
                        "Q: What do the colors mean?" + Environment.NewLine + 
                        "A: It depends on the options! The option that affects the colors the most is the Completion Style option."),
                    new TextNoAction(helpMenuText, "Bugs", "If you come across any bugs, please make an entry on the issue tracker at http://code.flex-game.example/issues or drop me a line at flex@flex-game.example if you would be so kind."), 
                    new MenuMenuItem(helpMenuText, "Version History",
                        new ManualMenu(new IMenuItem[]{
                            new TextNoAction(versionMenuText, "Alpha note", "The current version is an alpha release. It probably has bugs, and many features are yet to be implemented. If you'd like to have a particular feature implemented, drop me a line at flex@flex-game.example if you'd be so kind."),
                            new TextNoAction(versionMenuText, "Version 1.9", 
                                "Version 1.9 - XBox - " + Environment.NewLine +
                                "* Added three tutorials" + Environment.NewLine +
                                "* Overview text is now displayed before the game starts" + Environment.NewLine +
                                "* Starting Height option" + Environment.NewLine +
                                "* Maximum Drop Pieces option" + Environment.NewLine +
                                "* Changed background and textures" + Environment.NewLine +
                                "* Worked on compatibility with the XBox 360" + Environment.NewLine +
                                "* Added a step for controller activation, for better handling with guitar and other non-standard controllers" + Environment.NewLine +
                                "* Made activation the only controller selection process" + Environment.NewLine +
                                "* Added EasyMove option" + Environment.NewLine +
                                "* Made Easy mode easier" + Environment.NewLine +
                                "* Fixed layout issues on boards much wider than they were tall" + Environment.NewLine +
                                "* Reworked the game starting screen, and added more information" + Environment.NewLine +
                                "* Provide better feedback if pieces are falling and the player can't control them" + Environment.NewLine +
                                "* Fixed a bug in fall dependency loop checking that probably wouldn't ever cause any noticible issues aside from a slight performance problem (and it also complicated the debugging for the next mentioned bug)" + Environment.NewLine +
                                "* Fixed a bug where blocks would sometimes overlap in cases where the blocks came from different pieces where each piece had been split under pieces fall style" + Environment.NewLine +
                                "* Added a better texture for the glue between the pieces" + Environment.NewLine +
                                "* Lowered the default d-pad move speed (i.e. increased the delay)" + Environment.NewLine +
                                "* Changed the name of the executable (to remove the platform name)" + Environment.NewLine +
                                "* Fixed superfluous loading from content (perf)" + Environment.NewLine +
                                "* Created an (internal) UI scaling system to better handle more or less space on the screen or the board" + Environment.NewLine +
                                "* Updated the diagnostics game to provide better diagnostics about resolution and pieces" + Environment.NewLine +
                                "* Fixed a bug which allowed pieces to be rotated off the top edge of the board" + Environment.NewLine +
                                "* Made the menu remember where it was on previous menu for when you go back to a previous menu" + Environment.NewLine +
                                "* Fixed bug that cancelled song effect sounds when two song effects were earned quickly" + Environment.NewLine +
                                "* Resumed progress in music library after song effect finishes" + Environment.NewLine +
                                "* Renamed the game" + Environment.NewLine +
                                "* Changed the layout of the main menu" + Environment.NewLine +
                                "* Added a scroll notification indicator (thumbsticks) when scroll areas can be scrolled" + Environment.NewLine +
                                "* Added a new easter egg" + Environment.NewLine +
                                "* Substantial performance improvements, mostly in multiple pieces falling simultaneously, specifically because XBox performance was lacking" + Environment.NewLine +
                                "* Fixed a couple of bugs in setup for the tutorials" + Environment.NewLine +
                                "* Fixed a bug with Easy Spin preventing the initial fall" + Environment.NewLine +
                                "* Adjusted bottom text to better fit with 480i overscan" + Environment.NewLine +
                                "* Fixed a bug when trying to pre-manipulate a piece when there wasn't a next piece (like in the tutorials)" + Environment.NewLine +
                                "* Added more information to the game over text" + Environment.NewLine +
                                "* Adjusted the appearance some the height bars" + Environment.NewLine +
                                "* Redid game and menu layout to better support titlesafe areas" + Environment.NewLine +
                                "* Fixed a bug where a reward song wouldn't play on the XBox" + Environment.NewLine +
                                "* Fixed a bug where the game would crash when XNA incorrectly reports the status of the visibility of the guide" + Environment.NewLine +
                                "* Reduced music volume by 50%" + Environment.NewLine +
                                "* Menu Icons"),
                            new TextNoAction(versionMenuText, "Version 1.8", 
                                "Version 1.8 - Color Modes - 31 March 2011" + Environment.NewLine +
                                "* Added Straight complete mode " + Environment.NewLine +
                                "* Added Squares complete mode" + Environment.NewLine +
                                "* Added completion count options" + Environment.NewLine +
                                "* Added a couple of named modes for these new options" + Environment.NewLine +
                                "* Previously, if you had a completion, at the same time as going above the staging line, the game would cause you to lose, and would not count the completion. This was changed so that the completion will first be scored and removed, and then the loss check occurs."),
                            new TextNoAction(versionMenuText, "Version 1.7c", 
                                "Version 1.7c - Music - 23 Feb 2011" + Environment.NewLine +
                                "* Added theme music to the game."),
                            new TextNoAction(versionMenuText, "Version 1.7b", 
                                "Version 1.7b - XNA 4 - 5 Jan 2011" + Environment.NewLine +
                                "* Converted the project to XNA 4." + Environment.NewLine +
                                "* Added an installer"),
                            new TextNoAction(versionMenuText, "Version 1.7a", 
                                "Version 1.7a - Main Menu Redesign - 25 Nov 2010" + Environment.NewLine +
                                "* Redesigned the main menu to be more user friendly and less daunting." + Environment.NewLine +
                                "* Incorporated the contents of the readme.txt file into the main menu"),
                            new TextNoAction(versionMenuText, "Version 1.7", 
                                "Main Menu - 30 Oct 2010" + Environment.NewLine +
                                "* Added Initial Piece Height option" + Environment.NewLine +
                                "* Added Keyboard configuration XML" + Environment.NewLine +
                                "* Added an installer for the game"),
                            new TextNoAction(versionMenuText, "Version 1.6a", 
                                "26 Aug 2010" + Environment.NewLine +
                                "* Fixed a bug where the application couldn't be run in protected locations"),
                            new TextNoAction(versionMenuText, "Version 1.6", 
                                "Menu Options - 24 Aug 2010" + Environment.NewLine +
                                "* Let wall kick kick a little off of pieces (and not just walls)" + Environment.NewLine +
                                "* Added labels to the sidebar panels" + Environment.NewLine +
                                "* Added a background image to the game" + Environment.NewLine +
                                "* Added custom rotation position" + Environment.NewLine +
                                "* Fixed a display bug with save piece and drop shadow where the drop shadow of the stored piece could briefly appear in the wrong position" + Environment.NewLine +
                                "* Added options categories" + Environment.NewLine +
                                "* Added saving and loading of option sets" + Environment.NewLine +
                                "* Added named option sets" + Environment.NewLine +
                                "* Default option set" + Environment.NewLine +
                                "* Random option set" + Environment.NewLine +
                                "* Show Grid Lines option"),
                            new TextNoAction(versionMenuText, "Version 1.5", 
                                "Advanced Controls - 23 June 2010" + Environment.NewLine +
                                "* Fixed a bug where the height bar setting couldn't turn the bar off" + Environment.NewLine +
                                "* Fixed a bug where you might be able to stick a piece slid to one side" + Environment.NewLine +
                                "* Added custom video resolutions " + Environment.NewLine +
                                "* Added quick drop" + Environment.NewLine +
                                "* Added soft landing" + Environment.NewLine +
                                "* Added easy spin" + Environment.NewLine +
                                "* Added pre-rotate" + Environment.NewLine +
                                "* Added Wall Kick" + Environment.NewLine +
                                "* Added fast move piece" + Environment.NewLine +
                                "* Added save piece"),
                            new TextNoAction(versionMenuText, "Version 1.4", 
                                "Version 1.4 - Future Pieces - 26 May 2010" + Environment.NewLine +
                                "* Added a version number to the copyright text" + Environment.NewLine +
                                "* Added a goal pane" + Environment.NewLine +
                                "* Change the block images to something not made with MSPaint" + Environment.NewLine +
                                "* Fixed a bug where a piece might not enter play at the top of the board" + Environment.NewLine +
                                "* Added backslash as an option for flip on keyboards" + Environment.NewLine +
                                "* Added an 'Achievement'! The game now notifies you, and keeps track of clearing the whole board" + Environment.NewLine +
                                "* Added a staging option, to change how pieces come onto the board" + Environment.NewLine +
                                "* Added the invisible pieces option" + Environment.NewLine +
                                "* Added <Escape> as a keyboard option for Menu, and Exit" + Environment.NewLine +
                                "* Fixed a bug where you could flip the piece, even when it wasn't allowed" + Environment.NewLine +
                                "* Allowed the resizing of the preview area to better fit the pieces of various sizes" + Environment.NewLine +
                                "* Added text describing how the game ends" + Environment.NewLine +
                                "* Added Hexominoes" + Environment.NewLine +
                                "* Added the drop shadow option" + Environment.NewLine +
                                "* Added the highest piece bar option" + Environment.NewLine +
                                "* Added the ability to see the next piece in the staging area"),
                            new TextNoAction(versionMenuText, "Version 1.3a", 
                                "23 Apr 2010" + Environment.NewLine +
                                "* Bug - Couldn't affect which Polyominoes would display" + Environment.NewLine +
                                "* Bug - Couldn't change the piece fall type."),
                            new TextNoAction(versionMenuText, "Version 1.3", 
                                "Keyboard - 21 Apr 2010" + Environment.NewLine +
                                "* Added a 'Number of Colors option and made the color pallete depend on settings" + Environment.NewLine +
                                "* Fixed a more complicated bug occuring when Pieces Fall mode and Pentominoes modes were enabled where it was possible for pieces to get stuck on each other and not fall; more graph theory, but the previous code made the fix easier" + Environment.NewLine +
                                "* Added the copyright notice to the game" + Environment.NewLine +
                                "* Added another Easter Egg" + Environment.NewLine +
                                "* Added keyboard support" + Environment.NewLine +
                                "* Rewrote the button text code more" + Environment.NewLine +
                                "* Changed the main menu" + Environment.NewLine +
                                "* Allowed options to have spaces in the name of the values" + Environment.NewLine +
                                "* Dynamically checks controller connectivity, and pauses game if controller disconnects" + Environment.NewLine +
                                "* Added Pieces to Preview option (this was going in version 1.4, but it is such an important feature, I wanted to get it in this version)" + Environment.NewLine +
                                "* Added the ability to slide a piece left and right"),
                            new TextNoAction(versionMenuText, "Version 1.2", 
                                "Score - 30 March 2010" + Environment.NewLine +
                                "* Changed the color of the background of the board for better contrast" + Environment.NewLine +
                                "* Added the Hide Board on Pause setting" + Environment.NewLine +
                                "* Added sidebars to the game specifically:" + Environment.NewLine +
                                "* The game now keeps track of the number of completed lines" + Environment.NewLine +
                                "* The application now detects your screen resolution, and tries to adjust the content based on your screen size. I have some code in place for Fullscreen, and fullscreen windowed mode, but the interface was clunky and this was probably really all people want anyway. If you want more video options let me know, and I can probably add in another feature or two to your liking" + Environment.NewLine +
                                "* Updated the readme. Okay, I do that every time, but this time I made the column width of the readme 75 characters (up from 50)." + Environment.NewLine +
                                "* Fixed a bug with one of the easter eggs (only occured with 'Allow Flip' enabled)." + Environment.NewLine +
                                "* Redesigned the main menu a little." + Environment.NewLine +
                                "* Added a background color during play"),
                            new TextNoAction(versionMenuText, "Version 1.1", 
                                "Flip Piece / Sounds - 10 March 2010" + Environment.NewLine +
                                "* Flip piece (and chirality correcting for it)" + Environment.NewLine +
                                "* Options always shown on main menu" + Environment.NewLine +
                                "* Controller Layout (Press [Y] on main menu)" + Environment.NewLine +
                                "* The game now shows you the final state of the board upon losing" + Environment.NewLine +
                                "* Fixed a bug occuring when Pieces Fall mode and Pentominoes were enabled where it was possible for pieces to get stuck on each other and not fall; this required some graph theory to dynamically identify and fix" + Environment.NewLine +
                                "* Added sound effects"),
                            new TextNoAction(versionMenuText, "Version 1.0", 
                                "Polyomino Selection - 28 February 2010" + Environment.NewLine +
                                "Well, there weren't any previous versions, so all of it is new! There was one previous version sent out to a very very small group (and tested internally by family (mostly by my wife who loves the game (most of the time))). The previous version:" + Environment.NewLine +
                                "* didn't have the ability to select which polyominos would fall" + Environment.NewLine +
                                "* had an additional bug with the delays not working properly"),
                                }),
                            "Shows details about the previous versions."),
                    new SettingsMenuItem(helpMenuText, "Diagnostics", "Plays a diagnostics game",
                        new GameSettings()
                        {
                            StartedMessage = "Diagnostics:[X][Y][A][B][RTRIGGER][LTRIGGER][BACK][DPAD][GUIDE][LSHOULDER][LTHUMB][RSHOULDER][RTHUMB][START]►═≡→»□",
                            Diagnostics = true,
                        }, Game),
                    new TextNoAction(helpMenuText, "About", 
                        "Flex" + Environment.NewLine +
                        "Copyright 2009-2014 VallaRex Alvifen" + Environment.NewLine +
                        "Version 1.9")
                }));

            // Reuses the two help actions, so selecting Controls from the main menu leads to the
            // same two help screens as the help submenu.
            MenuCombiner controlMenu = new MenuCombiner(new ManualMenu(new IMenuItem[]{gameControls, keyboardControls}));

            // The root menu handed to the navigator. Only Start Game and Quit change the game
            // mode. The other entries open a submenu or show text, so activating them leaves
            // menuActionMode at NoAction.
            mainMenu = new MenuNavigator(new ManualMenu(new IMenuItem[]{
                new TextAction(mainMenuText, "Start Game",
                    delegate()
                    {
                        // Picked up by ChangeValue after the navigator activates this item, and
                        // returned from ProcessActions as Started.
                        this.menuActionMode = GameMode.Started;
                    },
                "Begins a new game" + Environment.NewLine +  "There are also many options you can change in the options menu.", "►"),

                new MenuMenuItem(mainMenuText, "Options", control, 
                    "Flex is flexible! There are many options you can change here."),

                new MenuMenuItem(mainMenuText, tutorialMenuText, tutorialMenu, "The tutorial teaches about some of the options in Flex."),

                new MenuMenuItem(mainMenuText, "Controls", controlMenu, "Sets up which controls are used, and how."),
                
                new TextNoAction(mainMenuText, "High Scores", "High score board not yet completed." + Environment.NewLine +
                    "Current best known high score on default settings:" + Environment.NewLine +
                    "My wife with 1583 lines."),

                new MenuMenuItem(mainMenuText, helpMenuText, help, "The help menu"),
                new TextNoAction(mainMenuText, "Credits", flexArt + Environment.NewLine + Environment.NewLine +
                    "Special Thanks" + Environment.NewLine + Environment.NewLine + specialThanks),
                new TextAction(mainMenuText, "Quit",
                    delegate()
                    {
                        // Returned the same way as Start Game. This matches the mode
                        // ProcessActions returns directly for GameAction.Menu.
                        this.menuActionMode = GameMode.Quit;
                    },
                "Quits the game", string.Empty),
            }), contentLoader);
        }
        #endregion

        #region Title Specific

        /// <summary>
        /// When the game title is showing, there is a logo kind of image that is part of the title.
        /// </summary>
        static readonly decimal menuLogoPortion = 0.33m;

        /// <summary>
        /// Builds four demonstration boards that share one piece manager. Each board's rectangle is
        /// twice the slot width and is pushed upward so that only its lower part shows inside the
        /// logo portion of the display area.
        /// </summary>
        void SetupTitle()
        {
            // Fraction of the display height reserved for the boards. DrawOptions places the menu
            // directly below this fraction.
            decimal menuPortion = menuLogoPortion;
            // Number of boards, which also divides the available width into slots.
            int menuSize = 4;
            
            // We aren't supposed to use the mutable settings.
            // The reason being, this is the menu system, it loads it later.
            GameSettings titleSettings = new GameSettings();
            // These are fixed title-screen settings, independent of the user's options: a 4 by 20
            // board, pieces taken in sequence by name, no completions, and no preview, store,
            // slide, pre-rotate or on-board next piece.
            titleSettings.DisplayBackground = false;
            titleSettings.PiecesToUse = Pieces.Name;
            titleSettings.Complete = CompleteStyle.Nothing;
            titleSettings.BoardSize = new Point(4, 20);
            titleSettings.High = 0;
            titleSettings.NextPiece = PiecePattern.SequentialStop;
            titleSettings.AllowFlip = true;
            titleSettings.Stage = StageType.Below;
            titleSettings.RandomFlipAndRotate = false;
            titleSettings.AllowSlide = false;
            titleSettings.PreRotate = false;
            titleSettings.ShowScore = false;
            titleSettings.ShowObjective = false;
            titleSettings.ShowDropShadow = false;
            titleSettings.ShowNextPieceOnBoard = false;
            // With PiecesToPreview at 0 and ShowNextPieceOnBoard, AllowSlide and PreRotate all
            // false, the FuturePieceManager constructor keeps its queue size at 0. Each call to
            // Next then generates its piece on demand instead of taking one from a preview list.
            titleSettings.PiecesToPreview = 0;
            titleSettings.PiecesToStore = 0;
            titleSettings.ShowHighest = false;
            titleSettings.ShowGridLines = false;
            this.menuBoardList = new List<Board>();

            // managerSettings is filled from titleSettings here, while DropPieces still has its
            // default value. DropPieces is switched off on titleSettings only afterwards. The
            // boards get the copy with DropPieces false, while the manager's HasPieces checks the
            // copy made here.
            GameSettings managerSettings = new GameSettings();
            SettingsReflector.Update(managerSettings, titleSettings);

            titleSettings.DropPieces = false;
            // One manager for all four boards, so every board draws from a single piece sequence
            // and PiecesGiven counts the pieces handed to all of them. Any MaximumDropPieces limit
            // therefore applies to the boards combined.
            FuturePieceManager futureManager = new FuturePieceManager(managerSettings, this.contentLoader);

            for (int i = 0; i < menuSize; i++)
            {
                // In box-art mode the boards span the full width. Otherwise they take the middle
                // half.
                double boxArtMenuPerc = titleSettings.IsBoxArtMode ? 1 : 0.5;

                // For a 1280-pixel-wide area outside box-art mode, this is 1280 * 0.5 / 4 = 160
                // pixels per slot.
                double boardWidth = displayArea.Width * boxArtMenuPerc / menuSize;

                // With the same numbers and a left edge of 0, board i starts at 160 * i, plus a
                // centring offset of 1280 * 0.5 / 2 = 320, minus half a slot (80). That gives 240,
                // 400, 560 and 720. Because each rectangle is 320 wide, neighbouring boards
                // overlap by half their width.
                double x = displayArea.Left + boardWidth * i;
                x += displayArea.Width * (1 - boxArtMenuPerc) / 2;
                x -= boardWidth * 1 / 2; // Account for a natural extra
                // In box-art mode the boards are raised a further 25 pixels.
                int lowerSplit = titleSettings.IsBoxArtMode ? 25 : 0;

                // The top edge is raised by the non-logo share of the height. For a 720-pixel-high
                // area at top 0, that is 0 - 720 * 0.67 = -482.4, truncated to -482. The board is
                // the full 720 high, so only its lowest 238 pixels fall inside the display. The
                // cast to decimal is needed because menuPortion is decimal.
                Rectangle boardRectangle = new Rectangle((int)x,
                    (int)((decimal)displayArea.Top - displayArea.Height * (1 - menuPortion) - lowerSplit),
                    (int)(boardWidth * 2), displayArea.Height);

                // Each board gets the same titleSettings and the shared futureManager, in
                // left-to-right order.
                Board board = new Board(titleSettings, boardRectangle, this.spriteBatch, contentLoader, futureManager);
                this.menuBoardList.Add(board);
            }
        }

        #endregion

        #region Controllable
        /// <summary>
        /// Handles a batch of actions and returns one mode for the whole batch. Navigation actions
        /// leave the result as it is, while mode actions and value changes overwrite it, so the
        /// last such action wins. For example, Down followed by Pause returns Started. Pause
        /// followed by Clockwise returns whatever ChangeValue reports, which is NoAction unless the
        /// selected item sets a mode. A null batch returns NoAction.
        /// </summary>
        protected override GameMode ProcessActions(IEnumerable<GameAction> actionsToPerform)
        {
            GameMode modeFromActions = GameMode.NoAction;
            if (null != actionsToPerform)
            {
                foreach (GameAction action in actionsToPerform)
                {
                    switch (action)
                    {
                        // Clockwise and CounterClockwise increase or decrease the selected item's
                        // value. The bottom-right hint text pairs them with the A and X buttons.
                        case GameAction.Clockwise:
                            modeFromActions = ChangeValue(true);
                            break;
                        case GameAction.CounterClockwise:
                            modeFromActions = ChangeValue(false);
                            break;
                        // Store steps back to the parent menu. The hint text pairs this with B.
                        case GameAction.Store:
                            this.mainMenu.ParentMenu();
                            break;
                        // Down and Up move the selection by one entry.
                        case GameAction.Down:
                            this.mainMenu.ChangeSelected(1);
                            break;
                        case GameAction.Up:
                            this.mainMenu.ChangeSelected(-1);
                            break;
                        // These shortcuts return a mode directly without touching the navigator or
                        // menuActionMode.
                        case GameAction.QuickDrop:
                            modeFromActions = GameMode.Help;
                            break;
                        case GameAction.Help:
                            modeFromActions = GameMode.KeyboardHelp;
                            break;
                        case GameAction.Pause:
                            modeFromActions = GameMode.Started;
                            break;
                        case GameAction.Menu:
                            modeFromActions = GameMode.Quit;
                            break;
                        // ScrollUp passes a positive amount and ScrollDown a negative one, so the
                        // navigator treats positive values as scrolling up.
                        case GameAction.ScrollUp:
                            this.mainMenu.ScrollDescription(10);
                            break;
                        case GameAction.ScrollDown:
                            this.mainMenu.ScrollDescription(-10);
                            break;
                        // These aren't all handled in this menu.
                        case GameAction.Left:
                        case GameAction.Right:
                        case GameAction.Flip:
                            break;
                        default:
                            throw new NotImplementedException(
                                string.Format("GameMenu.Actions doesn't know how to handle Action {0}", action));
                    }
                }
            }
            return modeFromActions;
        }

        /// <summary>
        /// This is irrelevant at this time.
        /// </summary>
        private GameMode ChangeValue(bool isPositive)
        {
            // Cleared first so that a mode set by an earlier activation cannot be returned again.
            // The navigator's ChangeValue may then run an item delegate, such as Start Game, which
            // writes the mode returned on the next line.
            this.menuActionMode = GameMode.NoAction;
            this.mainMenu.ChangeValue(isPositive);
            return this.menuActionMode;
        }

        /// <summary>
        /// Only the vertical component is used. RotationPosition scrolls the menu list and FastMove
        /// scrolls the description text. Any other cartesian action is ignored without throwing,
        /// unlike ProcessActions.
        /// </summary>
        protected override void ProcessCartesian(GameActionCartesian action, Vector2 cartesian)
        {
            switch (action)
            {
                case GameActionCartesian.RotationPosition:
                    this.mainMenu.ScrollMenu(cartesian.Y);
                    break;
                case GameActionCartesian.FastMove:
                    this.mainMenu.ScrollDescription(cartesian.Y);
                    break;
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances every demonstration board once per frame. The menu itself has no per-frame
        /// update.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (Board board in this.menuBoardList)
            {
                board.Update(gameTime);
            }
        }

        /// <summary>
        /// Box-art mode is read from a freshly constructed GameSettings, so the result depends only
        /// on how that type computes IsBoxArtMode by default.
        /// </summary>
        public void DrawOptions()
        {
            // Menu
            var settings = new GameSettings();
            if (!settings.IsBoxArtMode)
            {
                // The menu spans the width minus one divider buffer on each side, and starts below
                // the logo portion. For a 1280 by 720 area at the origin with UiScale 1, the
                // rectangle is left 55, top 237 (720 * 0.33 = 237.6), width 1170 and height 427
                // (720 * 0.67 - 55 = 427.4).
                Rectangle menuDisplayArea = new Rectangle(
                displayArea.Left + CenterDividerBuffer,
                (int)((decimal)displayArea.Top + displayArea.Height * menuLogoPortion),
                displayArea.Width - CenterDividerBuffer - CenterDividerBuffer,
                (int)((decimal)displayArea.Height * (1 - menuLogoPortion) - BottomBuffer));

                // Dereferences mainMenu, so this method depends on Reset having already run.
                this.mainMenu.Draw(this.spriteBatch, menuDisplayArea);
            }
        }

        /// <summary>
        /// Draws the corner text and then the demonstration boards, with the same fresh-settings
        /// box-art check as DrawOptions.
        /// </summary>
        public void DrawTitle()
        {
            var settings = new GameSettings();
            if (!settings.IsBoxArtMode)
            {
                // The leading line break moves the left text down by one line.
                contentLoader.Text.BottomLeftText(
                    "\r\nCopyright 2009-2014\r\nVallaRex Alvifen - Version 1.9");
                contentLoader.Text.BottomRightText(
                    "[A]Select/Increase Value [X]Select/Decrease Value\r\n" + 
                    "[B]Previous Menu              [Y]Controls Help");
            }

            // Drawn whether or not box-art mode is on, so the boards appear even when the corner
            // text and menu are hidden.
            foreach (Board board in this.menuBoardList)
            {
                board.Draw();
            }
        }

        #endregion
    }
}
