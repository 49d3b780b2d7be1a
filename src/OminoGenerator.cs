/*
 * Builds the pool of piece shapes chosen by the settings flags and hands out new pieces from it
 * one at a time. Each nested OminoList subclass yields a fixed set of templates. The base
 * constructor stores them by name and, when flipping is off, adds a flipped copy of each chiral
 * one. GenerateAllPieces concatenates the chosen lists into validTemplates, whose order is the
 * order the sequential patterns follow. Next picks a template by the configured pattern, and Build
 * turns each of its points into a block coloured from the palette and tagged with an id from a
 * shared static counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Quaronix.Flex.GameModes;

namespace Quaronix.Flex
{
	public class OminoGenerator
	{
		#region Ids

		/// <summary>
		/// Shared by every generator; post-increment means the first id is 0 and each read of
		/// UniquePieceId uses up one value.
		/// </summary>
		static int _nextPieceId;
		public static int UniquePieceId { get { return _nextPieceId++; } }

		#endregion

		#region Templates

		#region BaseClasses

		public abstract class OminoList
		{
			/// <summary>
			/// A name that is not a key throws KeyNotFoundException from the dictionary.
			/// </summary>
			public Template this[string name] { get { return list[name]; } }
            public IEnumerable<Template> All() { return list.Values; }

			/// <summary>
			/// Keyed by template name; All returns every stored value, including those kept under
			/// generated keys.
			/// </summary>
			private Dictionary<string, Template> list = new Dictionary<string, Template>();
			protected GameSettings settings;

			public OminoList(GameSettings settings)
			{
				// Items is virtual and runs during this base constructor, before any subclass
				// constructor body, so settings must be set first because Name.Items reads it.
				this.settings = settings;
				foreach (var item in Items())
				{
					Add(item);
					// With AllowFlip off, a chiral shape's flipped form is added as its own
					// template right after the original.
					if (!settings.AllowFlip && item.Chiral) Add(item.Flip());
				}
			}

			private void Add(Template item)
			{
				// A repeated name, such as a flipped copy may carry, is stored under a new GUID
				// key so neither entry is lost; the name indexer still finds only the first.
				if (list.ContainsKey(item.Name)) list.Add(Guid.NewGuid().ToString(), item);
				else list.Add(item.Name, item);
			}

			/// <summary>
			/// Each subclass yields its shapes here; the base constructor enumerates them once.
			/// </summary>
			protected abstract IEnumerable<Template> Items();
		}
		#endregion

		#region Specific Lists
		public class Monomino : OminoList
		{
			public Monomino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("Monomino", new int[2] { 0, 0 });
			}
		}
		public class Domino : OminoList
		{
			public Domino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{

				yield return new Template("Domino", new int[4] { 0,0, 0,1 });

			}
		}
		public class Triomino : OminoList
		{
			public Triomino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("Straight Triomino", new int[6] { 0, 0, 0, -1, 0, 1 });
				yield return new Template("L Triomino", new int[6] { 0, 0, 0, 1, 1, 0 });
			}
		}
		public class Tetromino : OminoList
		{
			public Tetromino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("Straight Tetromino", new int[8] { 0, 0, 0, 1, 0, -1, 0, 2 });
				yield return new Template("Square Tetromino", new int[8] { 0, 0, 1, 0, 1, 1, 0, 1 });
				yield return new Template("Z Skew Tetromino", true, new int[8] { 0, 0, 0, -1, -1, -1, 1, 0 });
				yield return new Template("L Tetromino", true, new int[8] { 0, 0, 0, 1, 0, 2, 1, 2 });
				yield return new Template("T Tetromino", new int[8] { 0, 0, 1, 0, 0, 1, -1, 0 });
			}
		}
		public class Pentomino : OminoList
		{
			public Pentomino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("F Pentomino", true, new int[10] { 0, 0, 0, 1, 0, -1, -1, 0, 1, -1 });
				yield return new Template("L Pentomino", true, new int[10] { 0, 0, 0, -1, 0, -2, 0, 1, 1, 1 });
				yield return new Template("I Pentomino", new int[10] { 0, 0, 0, 1, 0, -1, 0, 2, 0, -2 });
				yield return new Template("N Pentomino", true, new int[10] { 0, 0, 0, -1, 0, -2, -1, 0, -1, 1 });
				yield return new Template("P Pentomino", true, new int[10] { 0, 0, 1, 0, 1, -1, 0, -1, 0, 1 });
				yield return new Template("T Pentomino", new int[10] { 0, 0, 0, 1, 0, -1, 1, 0, 2, 0 });
				yield return new Template("U Pentomino", new int[10] { 0, 0, 1, 0, -1, 0, 1, -1, -1, -1 });
				yield return new Template("V Pentomino", new int[10] { 0, 0, 0, 1, 1, 0, 0, 2, 2, 0 });
				yield return new Template("W Pentomino", new int[10] { 0, 0, 0, 1, 1, 0, 1, -1, -1, 1 });
				yield return new Template("X Pentomino", new int[10] { 0, 0, 0, 1, 1, 0, 0, -1, -1, 0 });
				yield return new Template("Y Pentomino", true, new int[10] { 0, 0, 0, 1, 1, 0, 0, -1, 0, -2 });
				yield return new Template("S Pentomino", true, new int[10] { 0, 0, 0, 1, 1, -1, 0, -1, -1, 1 });
			}
		}
		public class Hexomino : OminoList
		{
			public Hexomino(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("I Hexomino", new int[12] { 0, 0, 0, 1, 0, -1, 0, 2, 0, -2, 0, 3 });
				yield return new Template("L Hexomino", true, new int[12] { 0, 0, 0, 1, 0, -1, 0, 2, 0, -2, 1, 2 });
				yield return new Template("Lower-case Y Hexomino", true, new int[12] { 0, 0, 0, 1, 0, -1, 0, 2, 0, -2, 1, 1 });
				yield return new Template("Handlebar Hexomino", new int[12] { 0, 0, 0, 1, 0, -1, 1, 0, 0, 2, 0, -2 });
				yield return new Template("Offset Skew Hexomino", true, new int[12] { 0, 0, 0, 1, -1, 1, 1, 0, 2, 0, 3, 0 });
				yield return new Template("P Hexomino", true, new int[12] { 0, 0, 0, 1, -1, 1, 1, 0, 2, 0, -1, 0 });
				yield return new Template("Capital F Hexomino", true, new int[12] { 0, 0, -1, 0, -1, 1, 1, 0, 2, 0, 1, 1 });

				yield return new Template("C Hexomino", new int[12] { 0, 0, 1, 0, 0, 1, 0, 2, 0, 3, 1, 3 });
				yield return new Template("Thorn Hexomino", new int[12] { 0, 0, -1, 0, 0, 1, 1, 0, 2, 0, 1, 1 });
				yield return new Template("V Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 0, 3, 1, 0, 2, 0 });
				yield return new Template("Lambda Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 0, -1, 1, 0, 2, 0 });
				yield return new Template("Capital T Hexomino", new int[12] { 0, 0, 0, 1, 0, -1, 1, 0, 2, 0, 3, 0 });
				yield return new Template("R Hexomino", true, new int[12] { 0, 0, -1, 0, -1, 1, 0, -1, 1, 0, 2, 0 });
				yield return new Template("Lower-case F Hexomino", true, new int[12] { 0, 0, -1, 0, -1, 1, 1, -1, 1, 0, 2, 0 });
				yield return new Template("S Hexomino", true, new int[12] { 0, 0, -1, 0, -1, 1, 2, -1, 1, 0, 2, 0 });

				yield return new Template("X Hexomino", true, new int[12] { 0, 0, -1, 0, 0, 1, 1, -1, 1, 0, 2, 0 });
				yield return new Template("Lower-case T Hexomino", new int[12] { 0, 0, -1, 0, 0, 1, 0, -1, 1, 0, 2, 0 });
				yield return new Template("Roof and Chimney Hexomino", true, new int[12] { 0, 0, 1, 0, 2, 0, 0, 1, 0, 2, 1, -1 });
				yield return new Template("Elephant Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 2, 1, 0, 1, -1 });
				yield return new Template("Skew Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 1, -1, 1, -2 });
				yield return new Template("Thick Skew Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 1, 1, 1, -1 });
				yield return new Template("Rectangle Hexomino", new int[12] { 0, 0, 0, 1, 1, 1, 1, 0, 2, 0, 2, 1 });
				yield return new Template("Flag T Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 1, -1, -1, 0 });
				yield return new Template("Elf Head Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 1, 1, -1, 0 });
				yield return new Template("Mountain Peak Hexomino", true, new int[12] { 0, 0, 0, -1, -1, 0, 1, 0, 1, 1, 2, 1 });
				yield return new Template("Long Z Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 2, 0, 2, -1 });
				yield return new Template("M Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 1, -1, 2, -1 });
				yield return new Template("U Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 2, 0, 2, 1 });
				yield return new Template("1 Hexomino", true, new int[12] { 0, 0, 0, 1, 0, 2, 1, 1, 2, 1, 2, 0 });
				yield return new Template("Capital Y Hexomino", new int[12] { 0, 0, 0, 1, 1, 2, 1, 1, 2, 1, 2, 0 });

				yield return new Template("Mountain Range Hexomino", true, new int[12] { 0, 0, 0, 1, 1, 0, 1, -1, 1, -2, 2, -2 });
				yield return new Template("Stairs Hexomino", new int[12] { 0, 0, 0, 1, 0, 2, 1, 0, 2, 0, 1, 1 });
				yield return new Template("Fish Hexomino", new int[12] { 0, 0, 0, 1, 1, 0, 1, 1, 2, 1, 1, 2 });
				yield return new Template("Eighth Note Hexomino", true, new int[12] { 0, 0, 1, 0, 2, 0, 2, -1, 0, 1, 1, 1 });
				yield return new Template("Double Skew Hexomino", true, new int[12] { 0, 0, 1, 0, 1, 1, 2, 1, 2, 2, 3, 2 });
			}
		}
		public class Name : OminoList
		{
			public Name(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				// A Tetromino list is built with the inherited settings only to borrow its L shape
				// below.
				var tetr = new Tetromino(settings);
				var pent = new Pentomino(settings);
				yield return new Template("F", new int[]
				{ 
					0, 0,  1, 0,  2, 0,  0, 1,  0, 2,  0, 3,  1, 2,  0, 4
				});
				// The key holds the original shape added first, so any flipped copy added after it
				// is not what this returns.
				yield return tetr["L Tetromino"];
				
				yield return new Template("E", new int[] 
				{ 
					0, 0,  1, 0,  0, 1,  1, 1,  0, 2,  0, 3,  1, 3
				});
				yield return new Template("X", new int[] 
				{ 
					0, 0,  1, 1,  -1, -1,  1, -1,  -1, 1
				});
			}
		}

		public class Custom : OminoList
		{
			public Custom(GameSettings settings) : base(settings) { }

			protected override IEnumerable<Template> Items()
			{
				yield return new Template("Horizontal I Pentomino", new int[10] { 0, 0, 1, 0, -1, 0, 2, 0, -2, 0 });
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Position in validTemplates for the sequential patterns; starts at 0.
		/// </summary>
		private int sequentialTemplateIndex;

		#region Constructor

		GameSettings settings;
		ContentLoader content;
		ColorPalette palette;
		public OminoGenerator(GameSettings settings, ContentLoader content)
		{
			this.settings = settings;
			this.content = content;

			// Runs before the palette exists, which works because only Build, called later, uses
			// it.
			GenerateAllPieces(settings.PiecesToUse);

			palette = new ColorPalette(settings, content);
		}

		#endregion

		#region Initial Generation

		List<Template> validTemplates = new List<Template>();
		/// <summary>
		/// Clears and rebuilds validTemplates, so a later call replaces the whole piece set.
		/// </summary>
		public void GenerateAllPieces(Pieces piecesToUse)
		{
			validTemplates.Clear();
			// On the Valentine's Day easter egg a heart shape goes first in the pool; Build
			// recognises it by its name.
			if (EasterEggs.ShouldDoValentinesDay(settings))
			{
				validTemplates.Add(
					new Template("Heart Hexomino", new int[12] { 0, 0, 1, 0, -1, 0, 1, -1, -1, -1, 0, 1 })
				);
			}
			// Flags are tested independently, so any combination works; this fixed order (custom,
			// name, hexomino down to monomino, after any heart) is the order the sequential
			// patterns deal pieces.
			if ((piecesToUse & Pieces.Custom) != 0) validTemplates.AddRange(settings.CustomDropPieces);
			if ((piecesToUse & Pieces.Name) != 0) validTemplates.AddRange((new Name(settings)).All());
			if ((piecesToUse & Pieces.Hexomino) != 0) validTemplates.AddRange((new Hexomino(settings)).All());
			if ((piecesToUse & Pieces.Pentomino) != 0) validTemplates.AddRange((new Pentomino(settings)).All());
			if ((piecesToUse & Pieces.Tetromino) != 0) validTemplates.AddRange((new Tetromino(settings)).All());
			if ((piecesToUse & Pieces.Triomino) != 0) validTemplates.AddRange((new Triomino(settings)).All());
			if ((piecesToUse & Pieces.Domino) != 0) validTemplates.AddRange((new Domino(settings)).All());
			if ((piecesToUse & Pieces.Monomino) != 0) validTemplates.AddRange((new Monomino(settings)).All());

			// An empty selection, including custom alone with no custom pieces, falls back to the
			// name shapes when easter eggs are on and otherwise to the single monomino.
			if (validTemplates.Count == 0)
			{
				if (settings.EasterEggs)
				{
					validTemplates.AddRange((new Name(settings)).All());
					return;
				}
				validTemplates.AddRange((new Monomino(settings)).All());
			}
		}

		#endregion

		#region Getting Pieces

		public Omino Next()
		{
			Template run;
			switch (settings.NextPiece)
			{
				case PiecePattern.Random:
					// Draws from the whole pool through Randomizer; the sequential index is
					// neither read nor advanced.
					run = Randomizer.Random(validTemplates);
					break;
				case PiecePattern.SequentialStop:
					// Once every template has been dealt, returns null instead of a piece;
					// HasMoreNonRandomPieces lets callers check first.
					if (sequentialTemplateIndex >= validTemplates.Count) return null;

					run = validTemplates[sequentialTemplateIndex];
					sequentialTemplateIndex++;
					break;
				case PiecePattern.SequentialLoop:
					run = validTemplates[sequentialTemplateIndex];
					// Wraps with modulo: with three templates the index runs 0, 1, 2, 0 and so on.
					sequentialTemplateIndex = (sequentialTemplateIndex + 1) % validTemplates.Count;
					break;
				// Any other enum value throws rather than returning no piece.
				default: throw new NotImplementedException(string.Format("PiecePattern {0} not implemented in OminoGenerator.Next()", settings.NextPiece));
			}
			
			return Build(run);
		}
		public bool HasMoreNonRandomPieces()
		{
			switch (settings.NextPiece)
			{
				case PiecePattern.Random:
				case PiecePattern.SequentialLoop:
					// Both patterns always produce a piece, so they report false; only
					// SequentialStop has a finite remainder to count.
					return false;
				case PiecePattern.SequentialStop:
					return sequentialTemplateIndex < validTemplates.Count;
				default: throw new NotImplementedException(string.Format("PiecePattern {0} not implemented in OminoGenerator.HasMorePieces()", settings.NextPiece));
			}
		}

		#endregion

		#region Building Pieces

		public Omino Build(Template template)
		{
			var blocks = new List<PositionedItem<Block>>();
			// One new block per template point, placed at that point within the piece.
			foreach (Point p in template.Points)
			{
				Block next;
				// Any template whose name starts with Heart uses the first complex block image
				// instead of a palette colour.
				if (template.Name.StartsWith("Heart"))
				{
					next = new Block(content.ComplexBlockImages[0]);
				}
				else
				{
					next = new Block(palette);
				}
				blocks.Add(new PositionedItem<Block> (p, next));
			}
			// Each built piece gets a fresh id from the shared counter, even when two are built
			// from the same template.
			return new Omino(settings, UniquePieceId, template.Name, blocks);
		}

		#endregion
	}
}
