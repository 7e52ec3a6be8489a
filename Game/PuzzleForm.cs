/*
 * Drives a three-seat card table on top of D.CardTable. UpdateFrame is the per-step entry point: it runs
 * the bidding loop while State.Focus is not -1, the response loop while State.IsWaiting is set,
 * its own trick play in phase All, and the base class otherwise. Seats other than 0 choose bids in
 * Bid and DecideResponse, discards in Exchange, leads in ChooseGuess and ApplyHint, and follows in
 * ComputeSelection. Seat 0 acts through ChoicePanel and ScorePanel dialogs, whose Disposed
 * handlers set t and call D.MainForm.Current.ScheduleStep() to resume, and through clicks routed to TryPlace. EndRound
 * scores the round through ScoreRound and Scoreboard, then resets the per-round SessionState.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Text;
using System.Windows.Forms;
using static System.Math;
using static System.Convert;
using Line = D.Line;
using ColorPalette = D.ColorPalette;
using ColorCode = D.ColorPalette.ColorCode;
using GameState = D.GameState;
using PlayerView = D.PlayerView;
using FlowState = D.MainForm.FlowState;

namespace Game {
	public class PuzzleForm : D.CardTable {
		#region nested classes
		/// <summary>
		/// Per-round data kept in v and reached through PuzzleForm.State. Reset clears it between
		/// rounds, but the static Stage survives because it is shared by every instance.
		/// </summary>
		public sealed class SessionState : D.CardTable.RoundState {
			public Ring Sequence;
			internal TileMask Phase;
			public D.Matcher Matcher;
			internal HandAnalyzer[] Snapshots;
			public int Rounds;
			/// <summary>
			/// Static, so it lives across rounds and instances. StartRound increments it when every
			/// seat passed and zeroes it otherwise. Reset maps 1 or 2 to phase Two and wraps 3 back
			/// to 0. ScoreRound multiplies phase-All penalties by it.
			/// </summary>
			public static int Stage;
			public string Message;
			public Rectangle Bounds;
			public bool IsTimerRunning;
			public bool IsWaiting;
			/// <summary>
			/// Seat index, or -1 until Bid records the first seat that reached its announcement
			/// step.
			/// </summary>
			public int Selection;
			public bool NeedsRedraw;
			/// <summary>
			/// Top-left of State.Bounds saved by SetCurrentStep; OnPaint draws Message from here.
			/// </summary>
			public Point Origin = Point.Empty;
			public Font Caption = new Font(FontFamily.GenericSansSerif,11f,FontStyle.Bold);
			/// <summary>
			/// Hint texts for seats 1 and 2 at index seat-1, drawn by OnPaint inside HintBounds and
			/// compared against text 5 by ShouldHint, ShouldHintFor and DecideResponse.
			/// </summary>
			public string[] Labels = new string[]{"",""};
			/// <summary>
			/// -1 keeps UpdateFrame out of StepBidding. StartRound sets it to 1 and each
			/// StepBidding call increments it, so a value above n.Length means every seat has
			/// spoken once.
			/// </summary>
			public int Focus = -1;

			/// <summary>
			/// Also resets the shared Scoreboard. CurrentTotal is set to 0 here, and StartRound
			/// reads that 0 as the cue to show the ScorePanel before the first deal.
			/// </summary>
			public SessionState (int playerCount,string plusPrefix,string minusPrefix) {
				Stage = 0;
				Scoreboard.ResetPlayers(playerCount);
				Scoreboard.CurrentTotal = 0;
				Scoreboard.SignPrefixes[0] = plusPrefix;
				Scoreboard.SignPrefixes[1] = minusPrefix;
			}
			/// <summary>
			/// Sixteen and SixtyFour send FinishGame and OnChoiceClosed straight into the exchange
			/// state instead of ending the round.
			/// </summary>
			public bool IsEndState {
				get {
					return Phase==TileMask.Sixteen || Phase==TileMask.SixtyFour;
				}
			}
			public bool IsLastRound {
				get {
					return Phase==TileMask.Two && A==1;
				}
			}
			/// <summary>
			/// Fixed at 10. It serves as the full-hand size in ApplyHint, the scoring multiplier in
			/// ScoreRound, the trick count in ScoreContract and the row count in DrawBoard.
			/// </summary>
			public int MaxRounds {
				get {
					return 10;
				}
			}
			/// <summary>
			/// Sequence is set to null, which makes the next StartRound build a fresh Matcher and
			/// Ring. Matcher is only disposed here; StartRound replaces it.
			/// </summary>
			public void Reset ()
			{
				A = 0;
				switch (Stage) {
				case 1:
					Phase = TileMask.Two;
					break;
				case 2:
					Phase = TileMask.Two;
					break;
				case 3:
					Stage = 0;
					Phase = TileMask.None;
					break;
				default:
					Phase = TileMask.None;
					break;
				}
				Sequence = null;
				Message = "";
				MarkerPlace = Point.Empty;
				// Width 70 is the same width HintBounds and SetCurrentStep use when they place a
				// box to the left of a seat anchor.
				Bounds = new Rectangle(0,0,70,global::D.Fonts.Label.Height);
				Selection = -1;
				NeedsRedraw = false;
				if (Matcher!=null)
					Matcher.Dispose();
			}
			public bool IsFirstStage {
				get {
					return Stage==0;
				}
			}
			public bool HasAttempts {
				get {
					return A!=0;
				}
			}
		}
		#endregion // nested classes

		#region public props
		/// <summary>
		/// The cast holds once InitializeState has assigned a SessionState to v.
		/// </summary>
		public SessionState State {
			get {
				return (SessionState)v;
			}
		}
		#endregion // public props

		#region private props
		/// <summary>
		/// seats is n.Length+1, so with n.Length 2 the table is open while e holds fewer than 6
		/// cards and d fewer than 3, or while e holds 6 or more and d fewer than 2. This is the
		/// strict-less-than counterpart of IsTableFull.
		/// </summary>
		bool IsTableOpen {
			get {
				int seats = n.Length+1;
				return e.Count<(seats<<1) && d.Count<seats
					|| d.Count<n.Length && e.Count>=(seats<<1);
			}
		}
		#endregion // private props

		#region protected overrides
		/// <summary>
		/// In phase All, the Suit values of the first two cards are read before any removal. When d
		/// holds more than n.Length cards, d[0] is hidden and moved into e at index RandomBelow(e.Count). g
		/// then advances, wrapping at n.Length, once for each position that d.Highest(firstSuit) (or
		/// d.Highest(secondSuit) when that is absent) now holds in d.
		/// </summary>
		protected override void AdvanceRound()
		{
			if (State.Phase == TileMask.All) {
				int firstSuit = d[0].Suit;
				int secondSuit = d[1].Suit;
				if (d.Count>n.Length) {
					ColorPalette card = d[0];
					card.FaceUp = false;
					d.RemoveAt(0);
					Invalidate(card.Bounds);
					e.Insert(RandomBelow(e.Count),card);
				}
				int steps = d.IndexOf(d.Highest(firstSuit));
				if (steps<0)
					steps = d.IndexOf(d.Highest(secondSuit));
				while (steps!=0) {
					if (++g==n.Length)
						g = 0;
					--steps;
				}
				CountGuess();
			} else {
				base.AdvanceRound();
				// After the base class finishes a round with seat 0's hand empty, g is restarted
				// at 0.
				if (IsHandEmpty)
					g = 0;
			}
		}

		/// <summary>
		/// In phase All this returns true only when g is 0, f is empty and seat 0 still holds
		/// cards, which leaves t at AwaitingPlayer. Every other case sets t to Playing. Other
		/// phases let ResolveWait filter the base result.
		/// </summary>
		protected override bool TryFinishRound()
		{
			if (State.Phase == TileMask.All) {
				if (g==0)
					ShowMarker(markerPlace);
				if (g==0 && f.Count==0
				    && !IsHandEmpty)
				{
					t = FlowState.AwaitingPlayer;
					return true;
				}
				t = FlowState.Playing;
				return false;
			} else {
				bool result = ResolveWait(true, base.TryFinishRound());
				if (g==0 && t!=FlowState.Playing)
					ShowMarker(markerPlace);
				return result;
			}
		}
		/// <summary>
		/// With refresh set, the wait state is recomputed first and an AwaitingPlayer result wins.
		/// Otherwise result passes through unless g is 0 and t is Playing. For example, result true
		/// with g 0 and t Playing returns false.
		/// </summary>
		private bool ResolveWait (bool refresh, bool result)
		{
			if (refresh) {
				RefreshWaitState();
				if (t==FlowState.AwaitingPlayer)
					return true;
			}
			if (result &&
				!(g==0 && t==FlowState.Playing))
				return result;
			return false;
		}

		/// <summary>
		/// Shifts bind looser than the arithmetic here, so top is
		/// ((Height-k.Height)&gt;&gt;1)-GameState.CardHeight. The d row is set after base.LayoutControls at
		/// y (top+Height-GameState.CardHeight-2)&gt;&gt;1, midway between the side hands and the bottom
		/// hand.
		/// </summary>
		protected override void LayoutControls()
		{
			int offset = (int)global::D.CardTable.StepWidth(2,5);
			int top = (Height-k.Height>>1) - GameState.CardHeight;
			i[1].Arrange(new Point(2,top),
			       2,2,0);
			i[PlayerCount].Arrange(new Point(496-GameState.CardWidth-2,top),2,
			       -2,0);
			f.Arrange(new Point(496-(2+GameState.CardWidth<<1),2),
			    1,(float)(2+GameState.CardWidth),0);
			i[0].Arrange(new Point(2,Height-GameState.CardHeight-2),
			       1,(int)global::D.CardTable.StepWidth(PlayerCount,o.Cards/SlotCount),0);
			base.LayoutControls();
			d.Arrange(new Point(2+offset,top+Height-GameState.CardHeight-2>>1),
			     1,(float)offset,0);
		}
		/// <summary>
		/// In two-player tables outside phase All, a trick won by a seat other than q is credited
		/// to the non-q seat of the pair. For example, with q 1 and g 2 the point goes to p[0].
		/// </summary>
		protected override void CountGuess()
		{
			int seat = g;
			if (State.Phase != TileMask.All && g != q && IsTwoPlayer)
				seat = q==0 ? 1 : 0;
			++p[seat];
			base.CountGuess();
		}
		/// <summary>
		/// Phase Two needs score above 3 and Four needs above 1. Higher phases accept any positive
		/// score only when allow is set. Example: phase Eight, score 1, allow false gives false.
		/// </summary>
		private bool IsStrongEnough (int score, bool allow)
		{
			if ((State.Phase == TileMask.Two && score>3)
				|| (State.Phase == TileMask.Four && score>1))
				return true;
			return State.Phase>TileMask.Four && score>0 ? allow : false;
		}
		/// <summary>
		/// index is a position in the counts list, so suit is index+1; -1 means no suit and adds
		/// nothing. The loop starts at the list position of i[g].Lowest(suit), moves one position down
		/// per step for at most CountOf(suit) cards, and stops at the first card protected by the o.Ace,
		/// o.Queen/o.King or o.King/o.Ace tests. It returns true while fewer than two picks exist, so callers
		/// chain calls until two are collected.
		/// </summary>
		private bool CollectDiscards (int index, ref ArrayList picks)
		{
			if (index!=-1) {
				int suit = index+1;
				ColorPalette lowest = i[g].Lowest(suit);
				if (lowest!=null) {
					int remaining = i[g].CountOf(suit);
					int position = i[g].IndexOf(lowest);
					while (picks.Count!=2 && remaining>0) {
						ColorPalette card = i[g][position];
						if (card.Rank==o.Ace
						    || (card.Rank==o.Queen && HasCard(suit,o.King))
						    || (card.Rank==o.King && HasCard(suit,o.Ace))) break;
						if (!picks.Contains(position))
							picks.Add(position);
						--remaining;
						--position;
					}
				}
			}
			return picks.Count!=2;
		}
		public void InvalidateHint()
		{
			// Selection must be seat 1 or 2 with a non-empty label, because Labels and HintBounds
			// are indexed by seat-1.
			if (State.Selection>0 && State.Labels[State.Selection-1]!="")
				Invalidate(HintBounds(State.Selection));
		}
		private int CountInSuit (int index)
		{
			// Maps the -1 that FindZeroes uses for "absent" to 0, so missing entries add nothing
			// to AssessHand's sum.
			return index==-1 ? 0 : i[g].CountOf(index+1);
		}
		/// <summary>
		/// In early play with more than two cards on d, the first card is skipped when the led
		/// value is read. Matcher.ShowVoid is told about g and led when the last card's Suit differs from it,
		/// and then about v.A too when that card is not v.A either and State has attempts. Unless
		/// seat 0 must act next, play continues after a 50 ms pause through D.MainForm.Current.ScheduleStep().
		/// </summary>
		protected override void AdvanceTurn()
		{
			int start = IsEarlyPlay && d.Count>2 ? 1 : 0;
			if (d.Count!=1) {
				int led = d[start].Suit,
					last = d[d.Count-1].Suit;
				if (led!=last) {
					State.Matcher.ShowVoid(g,led);
					if (State.HasAttempts && last!=v.A)
						State.Matcher.ShowVoid(g,v.A);
				}
			}
			if (++g==SlotCount)
				g = 0;
			if (IsComplete) {
				ShowMarker(Point.Empty);
				CloseTrick();
			} else RefreshWaitState();
			if (t!=FlowState.AwaitingPlayer) {
				System.Threading.Thread.Sleep(50);
				global::D.MainForm.Current.ScheduleStep();
			}
		}
		/// <summary>
		/// Only two-player early play with at least two cards on d is special. A card whose Suit
		/// differs from d[0] is refused when TurnHolds(first) holds, or when it also differs from d[1] and
		/// TurnHolds(second) holds.
		/// </summary>
		protected override bool IsValidChoice(ColorPalette card)
		{
			if (IsTwoPlayer && d.Count>1
			    && IsEarlyPlay) {
				int second = d[1].Suit,
					first = d[0].Suit;
				if (first!=card.Suit) {
					if (TurnHolds(first) || (IsTwoPlayer
					      && second!=card.Suit && TurnHolds(second))) return false;
				}
				return true;
			} else return base.IsValidChoice(card);
		}
		/// <summary>
		/// m.Count drives this. At 32, and outside the first stage, g and h step one seat back,
		/// wrapping to n.Length-1. At 0 the Snapshots array for seats 1 and 2 is recreated before
		/// the base call. Otherwise one card moves from m per call.
		/// </summary>
		protected override void UndoOrRemove()
		{
			int left = m.Count;
			if (left==32) {
				if (!State.IsFirstStage) {
					if (--g<0) g = n.Length-1;
					h = g;
				}
				State.MarkerPlace = markerPlace;
				base.Shuffle();
			}
			if (left==0) {
				State.Snapshots = new HandAnalyzer[2];
				base.UndoOrRemove();
				return;
			}
			// v.b flips on every call and g advances only on calls that leave it false, so a seat
			// receives cards two at a time unless f takes one.
			v.b = !v.b;
			int kitty = f.Count;
			// f takes the card when it holds exactly one, or when v.b is set, f does not hold two,
			// at most 26 cards remain in m and m.RandomIndex is below 9.
			if (kitty==1 || (v.b && kitty!=2
			    && left<=26 && m.RandomIndex<9)) {
				f.Take(ref m,--left,false);
			} else {
				i[g].Take(ref m,m.Count-1,
				       g==0);
				if (!v.b) {
					if (++g==SlotCount)
						g = 0;
				}
			}
		}
		/// <summary>
		/// Valid for seat 1 or 2 only, since j holds one anchor per such seat at seat-1. Seat 1's
		/// box sits 12 px to the right of its column. Seat 2's box sits 12 px plus the 70-px box
		/// width to the left of its anchor, and both are 12 px below anchor.Y-GameState.CardHeight.
		/// </summary>
		private Rectangle HintBounds (int seat)
		{
			Rectangle bounds = State.Bounds;
			Point anchor = (Point)j[seat-1];
			int left = seat==1 ? anchor.X+GameState.CardWidth+12 : anchor.X-12-70;
			bounds.Location = new Point(left,anchor.Y-GameState.CardHeight+12);
			return bounds;
		}
		/// <summary>
		/// Scans Rank values downward from rank-1 and stops before 0. Example: rank 5 with cards at 3
		/// and 1 returns the card at 3.
		/// </summary>
		private ColorPalette FindLowerCard (int suit, int rank)
		{
			for (int lower=rank-1; lower!=0; --lower) {
				if (HasCard(suit,lower))
					return i[g].Find(suit,lower);
			}
			return null;
		}
		/// <summary>
		/// Picks a follow card for g once d holds at least one card. There are three cases: g holds
		/// cards of led, g holds cards of v.A but not led, or neither. Each case falls back to a
		/// fixed pick when its rules choose nothing, and the card is played by C at the end.
		/// </summary>
		protected override void ComputeSelection()
		{
			bool early = IsEarlyPlay;
			int led = d[0].Suit;
			Line hand = i[g];
			ColorPalette choice = null;
			bool first = d.Count==1,
				second = d.Count==2;
			if (hand.CountOf(led)!=0) {
				// top starts as the Rank of d.Highest(led) and may be raised below before a card is
				// searched for above it.
				int top = d.Highest(led).Rank;
				TileMask phase = State.Phase;
				if (phase==TileMask.Sixteen) {
					if (q==g)
						TryFollow(top,led,ref choice);
					else {
						int other = OtherPlayer;
						ColorPalette lowest = i[g].Lowest(led);
						if (first) {
							// Leading position: hand.Lowest(led) is taken only when it and the other
							// seat's Lowest(led), if any, are both below top. Otherwise the card is
							// taken when q's Lowest(led) is above both top and g's own lowest.
							if (IsBeforeDeclarer) {
								ColorPalette otherLowest = i[other].Lowest(led);
								if (lowest.Rank<top && (otherLowest==null || otherLowest.Rank<top))
									choice = lowest;
							} else {
								ColorPalette declarerLowest = i[q].Lowest(led);
								if (declarerLowest!=null && declarerLowest.Rank>top && declarerLowest.Rank>lowest.Rank)
									choice = lowest;
							}
						} else if (PrefersHigh)
							choice = FindLowerCard(led,top);
					}
					if (choice==null)
						choice = hand.Highest(led);
				} else if (phase==TileMask.All) {
					if (first && early)
						choice = hand.Lowest(led);
					else {
						if (IsTwoPlayer)
							choice = FindLowerCard(led,top);
						else
							TryFollow(top,led,ref choice);
						if (choice==null)
							choice = hand.Highest(led);
					}
				} else {
					int next = g+1;
					if (next==SlotCount) next = 0;
					bool nextNotDeclarer = q!=next,
						nextVoid = i[next].CountOf(led)==0,
						nextHasTrump = i[next].CountOf(v.A)!=0;
					// hand.Lowest(led) is forced when g plays first and the next seat has no led but
					// holds v.A, or when led is not v.A and d[1] already is v.A.
					if ((first && nextVoid
					     && nextHasTrump) || (led!=v.A
					                  && second
					                  && d[1].Suit==v.A)) choice = hand.Lowest(led);
					else if (q!=g && !nextVoid && first && nextNotDeclarer) {
						bool declarerVoid = i[q].CountOf(led)==0;
						// A card above top is kept only when the next seat cannot go higher, q has
						// no led, the next seat is short in led but holds v.A, or q's highest led
						// card is at least as high as the candidate. Otherwise hand.Lowest(led) is
						// played.
						choice = FindHigherCard(led,top);
						ColorPalette nextHigher = FindHigherCardOf(led,top,next);
						bool keep = choice!=null && (nextHigher==null
						    || nextHigher.Rank>=choice.Rank
						    || declarerVoid
						    || (i[next].CountOf(led)<=1 && nextHasTrump)
						    || i[q].Highest(led).Rank>=choice.Rank);
						if (!keep)
							choice = hand.Lowest(led);
					} else if (q!=g && second && d[1].Suit==led) {
						// declarerWeak holds when q has no led, or when q's highest led outranks
						// g's highest.
						bool declarerWeak = i[q].CountOf(led)==0
							|| i[q].Highest(led).Rank>hand.Highest(led).Rank;
						if ((nextNotDeclarer && (d[1].Rank==top || declarerWeak))
						    || (!nextNotDeclarer && (d[0].Rank==top || declarerWeak))
						    ) choice = FindHigherCard(led,top);
						if (choice==null)
							choice = hand.Lowest(led);
					} else {
						if (IsTwoPlayer || g==q
						    || (g!=0 && second
						        && PrefersHigh
						        )) {
							// Matcher.Winner may raise top through the ref argument, and
							// hand.Find(led,top) then takes that card.
							if (State.Matcher.Winner(g,v.A,d.Count,
							          led,ref top,true))
								choice = hand.Find(led,top);
						} else if (first) {
							if (IsBeforeDeclarer) {
								int other = OtherPlayer;
								int otherCount = i[other].CountOf(led);
								if ((otherCount!=0
								     && i[other].Lowest(led).Rank<top)
								    || (otherCount==0
								        && led!=v.A
								        && i[other].CountOf(v.A)==0)
								    ) choice = FindHigherCard(led,top);
							} else if (i[q].CountOf(led)!=0) {
								// When q still holds led and its highest card outranks top, top is
								// raised so the chosen card must beat q's highest card.
								int declarerHigh = i[q].Highest(led).Rank;
								if (declarerHigh>top) top = declarerHigh;
								choice = FindHigherCard(led,top);
							} else if (led!=v.A && i[q].CountOf(v.A)==0)
								choice = FindHigherCard(led,top);
						}
						if (choice==null)
							choice = hand.Lowest(led);
					}
				}
			} else if (hand.CountOf(v.A)!=0) {
				// g holds no led but holds v.A. Two cases follow: it goes over the next seat's
				// highest v.A when the next seat lacks led, or it plays relative to the highest
				// v.A already on d.
				int next = NextPlayer(g);
				if (first && i[next].CountOf(led)==0
				    && i[next].CountOf(v.A)!=0) choice = FindHigherCard(v.A,i[next].Highest(v.A).Rank);
				else {
					State.Matcher.ShowVoid(g,led);
					choice = d.Highest(v.A);
					// trumpTop is the Rank of d.Highest(v.A), or 0 when d holds no v.A card, and choice is
					// cleared before the real pick.
					int trumpTop = choice==null ? 0 : choice.Rank;
					choice = null;
					if (IsTwoPlayer || g==q
					    || (g!=0 && d.Count==2
					        && PrefersHigh))
					{
						if (State.Matcher.TrumpWinner(g,v.A,d.Count,led,ref trumpTop))
							choice = hand.Find(v.A,trumpTop);
					} else {
						if (first && !IsBeforeDeclarer
						    && i[q].CountOf(led)==0)
							choice = BeatHighest(v.A,q);
						if (second && PrefersHigh && trumpTop!=0)
							choice = FindHigherCard(v.A,trumpTop);
					}
				}
				if (choice==null)
					choice = hand.Lowest(v.A);
			} else {
				// g holds neither led nor v.A, so the Matcher hears about both before a discard is
				// picked by phase.
				State.Matcher.ShowVoid(g,led);
				if (State.HasAttempts)
					State.Matcher.ShowVoid(g,v.A);
				switch (State.Phase) {
				case TileMask.Sixteen:
					if (q!=g) {
						int other = OtherPlayer;
						// Looks for a suit other than led in which g holds cards and the other
						// seat's lowest is under q's lowest. Such a suit is taken when g's lowest
						// is above q's lowest, or when g holds no more of it than q does.
						for (int suit=1; suit<5; ++suit) {
							ColorPalette declarerLowest = i[q].Lowest(suit);
							int count = i[g].CountOf(suit);
							if (suit!=led && count!=0
							    && declarerLowest!=null) {
								ColorPalette otherLowest = i[other].Lowest(suit);
								ColorPalette ownLowest = i[g].Lowest(suit);
								if (otherLowest!=null && otherLowest.Rank<declarerLowest.Rank) {
									if (ownLowest.Rank>declarerLowest.Rank
									    || count<=i[q].CountOf(suit)) {
										choice = hand.Highest(suit);
										break;
									}
								}
							}
						}
					} else
						choice = MatchResolver.ResolveCandidate(ref i,led,g);
					break;
				case TileMask.All:
					// In two-player early play, when g holds d[1]'s Suit, the card goes under d[1],
					// or is the highest of that Suit if nothing lower is held.
					if (IsTwoPlayer && d.Count>1 && early
					    && hand.CountOf(d[1].Suit)!=0) {
						choice = FindLowerCard(d[1].Suit,d[1].Rank);
						if (choice==null)
							choice = hand.Highest(d[1].Suit);
					} else
						choice = IsTwoPlayer ? MatchResolver.FindOpposingNode(i[0],i[1],led) : MatchResolver.ResolveCandidate(ref i,led,g);
					break;
				default:
					choice = PickBestCandidate(led);
					break;
				}
				if (choice==null)
					choice = hand.Highest(DiscardSuit(g,true));
			}
			PlayCard(choice,ref hand);
		}
		/// <summary>
		/// A single revealed hand, or seat 1's, moves its anchor to the top-left row at (2,
		/// GameState.CardHeight+4). Otherwise only the origin is lifted above the current anchor. Both the
		/// old and the new anchor areas are invalidated, then every card is set FaceUp and given its
		/// position from i[seat].PlaceOf.
		/// </summary>
		private void RevealHand (int seat, bool single)
		{
			Point origin = new Point(2,2);
			Rectangle area = new Rectangle(0,0,GameState.CardWidth,H.Fonts.Badge.Height);
			area.Location = (Point)j[seat-1];
			if (!single && seat!=1)
				origin.Y = ((Point)j[seat-1]).Y-GameState.CardHeight-2;
			else {
				j[seat-1] = new Point(2,GameState.CardHeight+4);
			}
			Invalidate(area);
			area.Location = (Point)j[seat-1];
			Invalidate(area);
			i[seat].Arrange(origin,1,
			          (int)global::D.CardTable.StepWidth(PlayerCount,o.Cards/SlotCount),0);
			int index = 0;
			foreach (ColorPalette card in i[seat]) {
				card.FaceUp = true;
				card.Place = i[seat].PlaceOf(index++);
			}
		}
		/// <summary>
		/// Rows shrink to fit: spacing is the height left after GameState.SheetBounds, ten rows of
		/// GameState.CardHeight+2 and one text line, divided by 9, plus GameState.CardHeight. Badges are drawn only
		/// for seats whose p entry is non-zero, and base.DrawTakenTricks stacks each seat's rows upward by that
		/// spacing.
		/// </summary>
		public override void DrawBoard (Graphics graphics) {
			int spacing = (Height-GameState.SheetBounds.Bottom-
			              State.MaxRounds*(GameState.CardHeight+2)-H.Fonts.Badge.Height) / 9
			    + GameState.CardHeight,
				step = (int)global::D.CardTable.StepWidth(15,3);
			Rectangle badge = new Rectangle(0,0,GameState.CardWidth,H.Fonts.Badge.Height);
			Point[] origins = new Point[n.Length],
					offsets = new Point[n.Length];
			using (B.GraphicsWrapper wrapper = new B.GraphicsWrapper(graphics)) {
				for (int seat = 0;
				     seat!=n.Length;
				     ++seat) {
					badge.Location = new Point(15+seat*step,
					                         Height-2-badge.Height);
					if (p[seat]!=0)
						wrapper.DrawText(n[seat].ShortName,ColorPalette.ToColor(ColorCode.Highlight),
							H.Fonts.Badge,badge);
					origins[seat] = new Point(15+seat*step,Height-4-badge.Height-GameState.CardHeight);
					offsets[seat] = new Point(0,-spacing);
				}
			}
			base.DrawTakenTricks(p,origins,offsets,graphics);
		}
		/// <summary>
		/// End states (Sixteen, SixtyFour) reopen the exchange with v.b set; every other phase ends
		/// the round.
		/// </summary>
		protected override void FinishGame()
		{
			if (State.IsEndState) {
				v.b = true;
				t = FlowState.Exchanging;
			} else t = FlowState.RoundEnded;
			global::D.MainForm.Current.ScheduleStep();
		}
		#endregion // protected overrides

		#region public ctors
		public PuzzleForm (PlayerView[] detailList,int startP,System.Reflection.Module mod)
			: base(detailList,startP,mod) {
			// Set after the base constructor has run.
			H.ControlBase.r = false;
		}
		#endregion // public ctors

		#region public methods
		public override void DrawOverlay (Graphics graphics) {
			// The base overlay is called with null graphics, and only the scoreboard is drawn on
			// the given surface.
			base.DrawOverlay(null);
			Scoreboard.DrawScoreboard(graphics,n,GameState.SheetBounds);
		}
		#endregion // public methods

		#region private methods
		/// <summary>
		/// The phase goes into g's Sequence slot. Sixteen and SixtyFour show text 1, other phases
		/// show value, and value -1 leaves the previous Message in place.
		/// </summary>
		private void Announce(TileMask phase,int focus,int value) {
			State.Sequence.SetSlot(g,phase);
			if (phase==TileMask.Sixteen || phase==TileMask.SixtyFour)
				State.Message = base.W((short)1);
			else if (value!=-1)
				State.Message = value.ToString();
			SetCurrentStep(focus,phase);
		}
		/// <summary>
		/// Anchors return to mid-height because RevealHand may have moved j[seat-1] to the top row.
		/// </summary>
		private void ResetLayout ()
		{
			State.Reset();
			Point anchor = new Point(2,
			                    (Height-k.Height>>1)+2);
			j[0] = anchor;
			j[1] = new Point(496-(GameState.CardWidth+2),anchor.Y);
		}
		/// <summary>
		/// Play continues only after the ScorePanel that StartRound opened has been disposed.
		/// </summary>
		private void OnScorePanelClosed (object sender,EventArgs args)
		{
			t = FlowState.Playing;
			global::D.MainForm.Current.ScheduleStep();
		}
		/// <summary>
		/// owed is taken*unit. When fewer than quota tricks remain and owed is under
		/// quota*unit/opponents, the shortfall is recorded. Example: unit 2, quota 4, two
		/// opponents, remaining 3, taken 1 gives owed 2, under 4, with missing 1; since quota is
		/// not 1, missing becomes unit, so 2 is recorded. With quota 4, missing 3, two opponents
		/// and taken 0, missing is unit doubled. Afterwards share is added to owed and settled
		/// against q.
		/// </summary>
		private void SettleOpponent (int seat,int unit,int remaining,int share,
		                 int taken,int quota,int opponents)
		{
			int owed = taken*unit;
			if (remaining<quota && owed<quota*unit/opponents) {
				int missing = quota-remaining;
				if (quota!=1 && missing==1) missing = unit;
				else if (quota==4 && missing==3 && opponents!=1) {
					missing = unit;
					if (taken==0) missing<<=1;
				} else missing = missing*unit/opponents;
				Scoreboard.RecordScore(seat,missing);
			}
			owed += share;
			if (owed!=0)
				Scoreboard.AdjustScore(seat,q,owed);
		}
		protected override bool CanFinish()
		{
			// Scoring happens only once seat 0's hand is empty.
			if (IsHandEmpty)
				return EndRound();
			return false;
		}
		/// <summary>
		/// Adds exactly one counts entry and one verdict per suit 1 to 4 in order, so index suit-1
		/// in counts names the suit, which FindZeroes, CollectDiscards and Exchange rely on. A suit
		/// held in none or all o.Ace ranks is fine as is. Otherwise CountMatches and either a discard
		/// check or CanSatisfy decide, and all Matcher lists go to those callees as clones. The
		/// result is true only when no suit was rejected.
		/// </summary>
		private bool EvaluateSuits (bool bidding,ref ArrayList counts,
		                 ref ArrayList discards,bool exchange) {
			ArrayList verdicts = new ArrayList();
			int opponent = g==1 ? 2 : 1;
			for (int suit=1; suit<5; ++suit) {
				// The clone keeps CollectInto, which adds f's cards through a ref, away from the
				// Matcher's own list.
				ArrayList held = (ArrayList)State.Matcher.Possible(g,g,suit).Clone();
				MatchResolver.CollectInto(f,ref held,exchange,suit);
				if (held.Count==0) {
					verdicts.Add(true);
					counts.Add(0);
				} else if (held.Count==o.Ace) {
					verdicts.Add(true);
					counts.Add(o.Ace);
				} else {
					ArrayList leaderRanks = State.Matcher.Possible(g,0,suit);
					ArrayList opponentRanks = State.Matcher.Possible(g,opponent,suit);
					int leaderCount = leaderRanks.Count,
						opponentCount = opponentRanks.Count;
					int most = leaderCount>opponentCount ? leaderCount : opponentCount;
					counts.Add(MatchResolver.CountMatches((ArrayList)leaderRanks.Clone(),(ArrayList)opponentRanks.Clone(),(ArrayList)held.Clone(),most>held.Count ? 0 : held.Count-most,leaderCount));
					// The discard rule applies when the first held entry is above 3, or when it is
					// not 1 and exactly one of the leader and opponent lists is empty.
					if ((int)held[0]>3 || ((int)held[0]!=1
					     && (leaderCount==0 && opponentCount!=0
					     || leaderCount!=0 && opponentCount==0))) {
						// Only 2-discards.Count slots remain, and plain bidding without exchange
						// may not plan discards, so either case rejects the suit.
						if (held.Count>2-discards.Count
						    || bidding && !exchange)
							verdicts.Add(false);
						else {
							foreach (int rank in held)
								discards.Add(i[g].IndexOf(i[g].Find(suit,rank)));
							verdicts.Add(true);
						}
					} else
						verdicts.Add(MatchResolver.CanSatisfy((ArrayList)leaderRanks.Clone(),(ArrayList)opponentRanks.Clone(),held,suit,leaderCount,ref discards,bidding && exchange || !bidding, ref i[g]));
				}
			}
			return verdicts.IndexOf(false)==-1;
		}
		/// <summary>
		/// Sets Phase and v.A, then moves State.Bounds: seat 0's box goes bottom-right above k,
		/// seat 1's to the right of its anchor, and seat 2's 82 px (box width plus 12) to the left.
		/// Both the old and the new bounds are invalidated, and v.SuitPlace is placed 24 px right and 2 px
		/// down from the new origin.
		/// </summary>
		public void SetCurrentStep (int focus,TileMask phase) {
			State.Phase = phase;
			v.A = focus;
			global::D.CardTable.trump = State.TrickTrump;
			Invalidate(State.Bounds);
			if (g==0)
				State.Bounds.Location = new Point(
					Width-State.Bounds.Width,
					Height-GameState.CardHeight-2-k.Height-State.Bounds.Height);
			else {
				Point anchor = (Point)j[g-1];
				int left = g==1 ? anchor.X+GameState.CardWidth+12 : anchor.X-82;
				State.Bounds.Location = new Point(left,
				                              anchor.Y-State.Bounds.Height-12);
			}
			Point origin = State.Bounds.Location;
			State.Origin = origin;
			origin.Offset(24,2);
			v.SuitPlace = origin;
			Invalidate(State.Bounds);
		}
		protected override void InitializeState()
		{
			// v is assigned before base.InitializeState runs, so State is usable from this point
			// on.
			v = new SessionState(n.Length,
			                 base.W((short)12),
			                 base.W((short)13));
			base.InitializeState();
			m.Arrange(new Point(2,2),8,
			    2,1);
		}

		/// <summary>
		/// One empty Line per seat, three in all.
		/// </summary>
		protected override Line[] CreateSlots()
		{
			Line[] slots = new Line[SlotCount];
			for (int seat=0; seat<SlotCount; ++seat)
				slots[seat] = new Line();
			return slots;
		}
		private void RefreshWaitState()
		{
			// Point.Empty goes to ShowMarker while play runs without input, and markerPlace while waiting on a seat
			// that can act.
			t = CanInteract ? FlowState.AwaitingPlayer : FlowState.Playing;
			if (t==FlowState.Playing)
				ShowMarker(Point.Empty);
			else ShowMarker(markerPlace);
		}
		/// <summary>
		/// w is cleared first. Contracts settle through ScoreContract(target, unit, quota). Sixteen
		/// records p[q]*10 when q took any trick and settles 10 otherwise.
		/// </summary>
		private void ScoreRound()
		{
			w = "";
			switch (State.Phase) {
			case TileMask.Two:
				ScoreContract(6,2,4);
				break;
			case TileMask.Four:
				ScoreContract(7,4,2);
				break;
			case TileMask.Eight:
				ScoreContract(8,6,1);
				break;
			case TileMask.Sixteen:
				if (p[q]>0)
					Scoreboard.RecordScore(q,p[q]*State.MaxRounds);
				else Scoreboard.SettleScore(q,State.MaxRounds);
				break;
			case TileMask.ThirtyTwo:
				ScoreContract(9,8,1);
				break;
			case TileMask.OneTwentyEight:
				ScoreContract(State.MaxRounds,State.MaxRounds,1);
				break;
			// Every seat above the lowest trick count pays (difference * Stage). Example: p
			// {1,1,3} at Stage 2 gives lowest seats {0,1} and seat 2 a penalty of 4. With the
			// first toggle off, each winner receives (4<<1)/2 = 4 from seat 2; with it on, 4 is
			// recorded for seat 2.
			case TileMask.All:
				ArrayList lowestSeats = new ArrayList();
				int lowest = p[0];
				lowestSeats.Add(0);
				for (int seat=1; seat<n.Length; ++seat) {
					int taken = p[seat];
					if (lowest>taken) {
						lowestSeats.Clear();
						lowest = taken;
						lowestSeats.Add(seat);
					} else if (lowest==taken)
						lowestSeats.Add(seat);
				}
				for (int seat=0; seat<n.Length; ++seat) {
					int penalty = (p[seat]-lowest)*SessionState.Stage;
					if (penalty!=0) {
						if (ScorePanel.FirstToggleOn)
							Scoreboard.RecordScore(seat,penalty);
						else foreach (int winner in lowestSeats)
							Scoreboard.AdjustScore(winner,seat,(penalty<<1)/lowestSeats.Count);
					}
				}
				break;
			}
		}
		/// <summary>
		/// Looks among suits other than led and v.A. A suit whose second CompareHolds pass lost
		/// nothing returns its lowest card at once. Otherwise the longest suit passing the first
		/// pass wins, ties going to the lower card. Failing that, the same length rule runs over
		/// the suits that did not pass.
		/// </summary>
		protected ColorPalette PickBestCandidate(int ledSuit) {
			ColorPalette best = null;
			ArrayList suits = global::D.CardTable.Numbers(State.Matcher.Suits);
			suits.Remove(ledSuit);
			suits.Remove(v.A);
			int other = OtherPlayer;
			bool safe = false;
			int bestCount = 0;
			ArrayList fallbackCards = new ArrayList();
			ArrayList fallbackCounts = new ArrayList();
			foreach (int suit in suits) {
				int count = i[g].CountOf(suit);
				ColorPalette lowest = i[g].Lowest(suit);
				if (count!=0) {
					if (CompareHolds(suit,other,out safe,i[q].Lowest(suit)==null,i[other].Lowest(suit)==null)) {
						if (safe) return lowest;
						if (bestCount==0 || count>bestCount || (count==bestCount
						                          && best.Rank>lowest.Rank)) {
							best = lowest;
							bestCount = count;
						}
					} else {
						fallbackCards.Add(lowest);
						fallbackCounts.Add(count);
					}
				}
			}
			if (best==null) {
				bestCount = (int)fallbackCounts[0];
				best = (ColorPalette)fallbackCards[0];
				for (int index=1; index<fallbackCards.Count; ++index) {
					int count = (int)fallbackCounts[index];
					ColorPalette card = (ColorPalette)fallbackCards[index];
					if (bestCount<count || ((bestCount==count)
					                 && best.Rank>card.Rank)) {
						best = card;
						bestCount = count;
					}
				}
			}
			return best;
		}
		/// <summary>
		/// Lists ranks in ascending order, so EliminateMatches can read each list from its end.
		/// </summary>
		private ArrayList RanksHeld(int suit, int seat) {
			ArrayList ranks = new ArrayList();
			for (int rank=1; rank<=o.Ace; ++rank) {
				if (i[seat].Holds(suit,rank))
					ranks.Add(rank);
			}
			return ranks;
		}
		/// <summary>
		/// With both other seats void, the result and safe are both true. Otherwise the first pass,
		/// with q's ranks in front, decides the result, and the second pass, with the other seat's
		/// ranks in front, decides safe. The second pass works on what the first left in the lists.
		/// </summary>
		private bool CompareHolds(int suit, int other, out bool safe, bool declarerVoid, bool otherVoid) {
			safe = true;
			if (!declarerVoid || !otherVoid) {
				ArrayList own = RanksHeld(suit,g),
					declarer = declarerVoid ? new ArrayList()
						: RanksHeld(suit,q),
					opponent = otherVoid ? new ArrayList()
						: RanksHeld(suit,other);
				int lost = 0;
				EliminateMatches(ref declarer,ref own,ref opponent,ref lost);
				bool result = lost==0;
				EliminateMatches(ref opponent,ref own,ref declarer,ref lost);
				safe = lost==0;
				return result;
			}
			return safe;
		}
		/// <summary>
		/// Removes q and g from AllPlayers and returns the first seat left.
		/// </summary>
		private int OtherPlayer {
			get {
				ArrayList seats = AllPlayers;
				seats.Remove(q);
				seats.Remove(g);
				return (int)seats[0];
			}
		}
		protected override void OnConfirm()
		{
			// When base.PersonDeclares is set the base handles confirmation. Otherwise the discard is made and
			// the choice flow closed as if the panel had been dismissed.
			if (base.PersonDeclares) {
				base.OnConfirm();
				return;
			}
			Exchange();
			OnChoiceClosed(null,EventArgs.Empty);
		}
		/// <summary>
		/// Registered through H.CardClick as the click handler of a hand. Only a card flagged FaceUp that passes
		/// IsValidChoice is moved, after source.b is taken off its a, and the turn then advances.
		/// Any other click leaves play waiting.
		/// </summary>
		protected void TryPlace(ColorPalette card,D.ClickPoint position)
		{
			if (card.FaceUp && IsValidChoice(card)) {
				Line source = card.Line;
				card.Raised-= source.Lift;
				PlayCard(card,ref source);
				AdvanceTurn();
			} else t = FlowState.AwaitingPlayer;
		}
		/// <summary>
		/// While seat 0 still holds cards, or when q reached target, q settles unit. Otherwise q
		/// pays the shortfall: target 6, unit 2 and p[q] 4 gives penalty 4. At round end that
		/// penalty is split between the remaining seats other than q and State.Rounds. With two
		/// such seats, each gets share 2 and remaining 6 tricks are checked against quota 4.
		/// </summary>
		private void ScoreContract(int target,int unit,int quota)
		{
			bool playing = !IsHandEmpty;
			int penalty = 0;
			if (playing || p[q]>=target)
				Scoreboard.SettleScore(q,unit);
			else {
				penalty = (target-p[q])*unit;
				Scoreboard.RecordScore(q,penalty);
			}
			if (!playing) {
				ArrayList seats = Scoreboard.GetPlayerIndices();
				seats.Remove(q);
				seats.Remove(State.Rounds);
				int remaining = State.MaxRounds-p[q];
				penalty/= seats.Count;
				if (seats.Count==2) {
					foreach (int seat in seats)
						SettleOpponent(seat,unit,remaining,penalty,p[seat],
						    quota,seats.Count);
				} else {
					int seat = (int)seats[0],
						taken = p[seat];
					// A single remaining seat also counts the tricks of seat State.Rounds when one
					// is set and the table is not two-player.
					if (State.Rounds!=-1 && !IsTwoPlayer)
						taken+= p[State.Rounds];
					SettleOpponent(seat,unit,remaining,penalty,taken,quota,1);
				}
			}
		}
		private bool HasCard(int suit, int rank) {
			return i[g].Holds(suit,rank);
		}
		/// <summary>
		/// All counters step down from the list ends together. lost is reset, then counts the steps
		/// where own's entry beats both primary's and tertiary's, with tertiary read as 0 once
		/// exhausted. Example: primary [5], own [7], tertiary empty gives lost 1.
		/// </summary>
		private static void EliminateMatches(ref ArrayList primary,ref ArrayList own,
			ref ArrayList tertiary,ref int lost)
		{
			lost = 0;
			int ownIndex = own.Count,
				tertiaryIndex = tertiary.Count,
				primaryIndex = primary.Count;
			while (primaryIndex!=0 && ownIndex!=0) {
				int primaryRank = (int)primary[--primaryIndex],
					ownRank = (int)own[--ownIndex];
				bool noTertiary = tertiaryIndex == 0;
				int tertiaryRank = noTertiary ? 0 : (int)tertiary[--tertiaryIndex];
				if (primaryRank>ownRank && primaryRank>tertiaryRank) {
					primary.RemoveAt(primaryIndex);
					own.RemoveAt(0);
					if (!noTertiary)
						tertiary.RemoveAt(0);
				}
				else if (ownRank>tertiaryRank) {
					own.RemoveAt(ownIndex);
					lost++;
					primary.RemoveAt(0);
					if (!noTertiary)
						tertiary.RemoveAt(0);
				} else {
					tertiary.Remove(tertiaryRank);
					own.RemoveAt(0);
					primary.RemoveAt(0);
				}
			}
		}
		/// <summary>
		/// Reveals every seat from D.CardTable.Numbers(PlayerCount) except q, using the single-hand layout when
		/// only one remains. Viewers 1 and 2 then receive each revealed hand through Matcher.Reveal.
		/// </summary>
		private void RevealHands ()
		{
			ArrayList list = global::D.CardTable.Numbers(PlayerCount);
			list.Remove(q);
			foreach (int seat in list)
				RevealHand(seat,list.Count==1);
			for (int viewer=1; viewer<SlotCount; ++viewer) {
				for (int seat=0; seat<SlotCount; ++seat)
					if (list.Contains(seat))
						State.Matcher.Reveal(viewer,i[seat],seat);
			}
		}
		private ColorPalette BeatHighest (int suit, int seat) {
			// Null when seat holds none of suit, or when g has nothing above that seat's highest
			// card.
			return i[seat].CountOf(suit)!=0 ? FindHigherCard(suit,i[seat].Highest(suit).Rank) : null;
		}
		/// <summary>
		/// secondZero is searched only from firstZero+1 to index 3. Example: counts {0,2,0,0} gives
		/// firstZero 0, secondZero 2, and one -1 since no entry is 1.
		/// </summary>
		private static void FindZeroes (out int firstZero,out int one,out int secondZero,ArrayList counts)
		{
			firstZero = counts.IndexOf(0);
			one = counts.IndexOf(1);
			secondZero = firstZero!=-1 && firstZero<3 ? counts.IndexOf(0,firstZero+1,3-firstZero) : -1;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			DrawMarks(e);
			// Drawn only between the Started and Closed flow states. A v.A above 2 picks the light
			// colour, and phase OneTwentyEight's message is drawn without the 5 px indent.
			if (t>FlowState.Started && t<FlowState.Closed) {
				Color color = ColorPalette.ToColor(v.A>2 ? ColorCode.Light : ColorCode.Accent);
				using (Brush brush = new SolidBrush(color))
				if (State.Phase == TileMask.OneTwentyEight)
					e.Graphics.DrawString(State.Message,global::D.Fonts.Label,brush,
						State.Origin.X,State.Origin.Y);
				else
					e.Graphics.DrawString(State.Message,global::D.Fonts.Label,
					                      brush,
					                      State.Origin.X+5,State.Origin.Y);
				using (B.GraphicsWrapper wrapper = new B.GraphicsWrapper(e.Graphics)) {
					for (int seat=1; seat<3; ++seat) {
						Rectangle bounds = HintBounds(seat);
						wrapper.DrawText(State.Labels[seat-1],ColorPalette.ToColor(ColorCode.Highlight),global::D.Fonts.Label,bounds);
					}
				}
			}
		}
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			// Runs once a parent exists. j gets the two seat anchors that ResetLayout then fills,
			// and the drawable area GameState.SheetBounds is fixed at 484x358.
			if (Parent!=null) {
				if (IsTwoPlayer) Parent.Text = base.W((short)2);
				k.Location = new Point(0,
					Height - GameState.CardHeight - 2 - k.Height);
				v.a = new Point(463,336);
				j.Add(Point.Empty);
				j.Add(Point.Empty);
				f.Limit = 2;
				ResetLayout();
				GameState.SheetBounds = new Rectangle(6,6,
				                    484,358);
			}
		}
		/// <summary>
		/// Seat 0 gets a dialog and true is returned to wait. Other seats bid and move on through
		/// NextBidder. last is true only on the final turn of the first go-round when every other
		/// seat has passed.
		/// </summary>
		bool StepBidding ()
		{
			t = FlowState.AwaitingDialog;
			if (g==n.Length)
				g = 0;
			// Past the first go-round, bidding ends when at least n.Length-1 slots are blank, and
			// seats whose slot is None are skipped.
			if (State.Focus>n.Length) {
				if (State.Sequence.BlankCount>=n.Length-1) {
					State.Focus = -1;
					t = FlowState.RoundEnded;
					State.Selection = -1;
					return false;
				}
				if (State.Sequence.GetSlot(g)==TileMask.None)
					return NextBidder;
			}
			++State.Focus;
			if (g==0) {
				ShowChoice(false,
				   State.Selection!=0,
				   true,
				   new EventHandler(OnBidChosen));
				return true;
			} else {
				Bid(State.Focus==n.Length && State.Sequence.BlankCount==n.Length-1);
				return NextBidder;
			}
		}
		/// <summary>
		/// If creating or adding the panel throws, bidding marks seat 0 None and closed runs at
		/// once, so the flow is not stuck waiting for a Disposed event.
		/// </summary>
		private void ShowChoice (bool responding,bool allowPass,bool bidding,EventHandler closed) {
			try {
				ChoicePanel panel = new ChoicePanel(State.Phase,v.A,responding,allowPass,
					bidding,
				    base.W((short)5),
				    responding ? base.W((short)6)
				      : base.W((short)1));
				panel.Disposed += closed;
				Controls.Add(panel);
			} catch {
				if (bidding)
					State.Sequence.SetSlot(0,TileMask.None);
				closed(null,EventArgs.Empty);
			}
		}
		/// <summary>
		/// Reading it has side effects: g is incremented, t becomes Playing, and false is always
		/// returned.
		/// </summary>
		private bool NextBidder {
			get {
				++g;
				t = FlowState.Playing;
				return false;
			}
		}
		/// <summary>
		/// Three entry states. A null Sequence starts a new round, first showing the ScorePanel
		/// when CurrentTotal is 0. NeedsRedraw reveals hands after the exchange. Otherwise bidding
		/// has finished and the result is dispatched.
		/// </summary>
		protected override void StartRound()
		{
			if (State.Sequence==null) {
				State.Matcher = new D.Matcher();
				State.Matcher.AttachTrick(ref d);
				State.Matcher.AttachHands(ref i,ref n);
				// The Ring starts at g, and Focus 1 sends the next UpdateFrame into StepBidding.
				State.Sequence = new Ring(g,n.Length);
				State.Focus = 1;
				if (Scoreboard.CurrentTotal==0) {
					t = FlowState.AwaitingDialog;
					string[] labels = new
					string[]{base.W((short)10),
					         base.W((short)6)+base.W((short)4),
					         base.W((short)11)};
					ScorePanel panel = new ScorePanel(labels);
					panel.Disposed += new EventHandler(OnScorePanelClosed);
					Controls.Add(panel);
					return;
				} else t = FlowState.Playing;
			} else if (State.NeedsRedraw) {
				State.NeedsRedraw = false;
				RevealHands();
				RefreshWaitState();
			} else {
				// With two cards in e and q being 0, seat 0 picks through the plain choice panel
				// and OnChoiceClosed resumes.
				if (e.Count==2 && q==0) {
					ShowChoice(false,false,false,new EventHandler(OnChoiceClosed));
					return;
				}
				int peak = State.Sequence.PeakPosition;
				// A None slot at the Ring's peak means everyone passed, so the hand is played out
				// as phase All from seat h, with seat 0 playing by clicks.
				if (State.Sequence.GetSlot(peak)==TileMask.None) {
					State.Phase = TileMask.All;
					SessionState.Stage++;
					ClearLabels();
					i[0].SetHandler(new H.CardClick(TryPlace));
					g = h;
					t = FlowState.Playing;
				} else {
					SessionState.Stage = 0;
					if (!v.b) {
						// The peak bidder becomes both g and q. SixtyFour moves every f card into
						// e, taking them from the last index down, and goes straight to exchange.
						g = q = peak;
						if (State.Phase!=TileMask.SixtyFour)
							t = FlowState.Declaring;
						else {
							int remaining = f.Count;
							while (remaining!=0)
								e.Take(ref f,--remaining,false);
							t = FlowState.Exchanging;
							v.b = true;
						}
						base.w = n[peak].Name+base.W((short)3)+(PersonDeclares ? "" : base.W((short)4));
					} else t = FlowState.Exchanging;
				}
			}
			global::D.MainForm.Current.ScheduleStep();
		}
		private void SetBid (TileMask bid)
		{
			State.Sequence.SetSlot(g,bid);
			// Labels index seat-1, so only seats 1 and 2 may call this.
			State.Labels[g - 1] = bid==TileMask.None ? base.W((short)5) : base.W((short)6);
			Invalidate(HintBounds(g));
		}
		/// <summary>
		/// Counterpart of IsTableOpen using equality. With n.Length 2, the table is full when e
		/// holds fewer than 6 and d exactly 3, or when e holds 6 or more and d exactly 2.
		/// </summary>
		bool IsTableFull {
			get {
				int seats = n.Length+1;
				return (e.Count<(seats<<1) && d.Count==seats)
					|| (d.Count==n.Length && e.Count>=(seats<<1));
			}
		}
		protected override bool IsWaiting
		{
			get
			{
				return !Scoreboard.AreAllFinished();
			}
		}
		protected override void ProcessTurnEnd ()
		{
			// The v.b branch runs after the exchange. If all other seats passed and this is
			// neither an end state nor the last round, the round ends at once.
			if (v.b) {
				v.b = false;
				if (State.Sequence.BlankCount==n.Length-1
				    && !(State.IsEndState || State.IsLastRound)) {
					EndRound();
					return;
				}
				ClearLabels();
				State.Matcher.SetAside(q,ref e,ref n,false);
				// Seat 0 plays by clicks in end states, in the last round, or when it bid.
				// Otherwise it is counted among those who passed.
				TileMask opening = State.Sequence.GetSlot(0);
				ArrayList passed = global::D.CardTable.Numbers(PlayerCount);
				if (State.IsEndState || State.IsLastRound
				    || opening!=TileMask.None) {
					i[0].SetHandler(new H.CardClick(TryPlace));
				} else passed.Add(0);
				if (State.IsEndState || State.IsLastRound) {
					// In end states and the last round a None opening slot is forced to One, which
					// lets CanInteract hand the Rounds seat to the clicking player.
					if (opening==TileMask.None) {
						opening = TileMask.One;
						State.Sequence.SetSlot(0,opening);
					}
				}
				State.NeedsRedraw = IsTwoPlayer || State.IsEndState
					|| !State.IsLastRound && State.Sequence.IsMixed;
				// State.Rounds is 2 at a two-player table. It is -1 when q is 0 in an end state or
				// nothing is redrawn. Otherwise it is the first candidate, q excluded, whose
				// Sequence slot is None.
				if (IsTwoPlayer)
					State.Rounds = 2;
				else if (State.IsEndState && q==0 || !State.NeedsRedraw) State.Rounds = -1;
				else {
					passed.Remove(q);
					int index = passed.Count;
					while (index!=0) {
						int seat = (int)passed[--index];
						if (State.Sequence.GetSlot(seat)!=TileMask.None)
							passed.Remove(seat);
					}
					State.Rounds = passed.Count==0 ? -1 : (int)passed[0];
				}
				if (opening==TileMask.One && State.Rounds!=-1)
					i[State.Rounds].SetHandler(new H.CardClick(TryPlace));
				g = h;
				// At a two-player table a start from seat 0 moves to seat 2 when q is not 0.
				if (IsTwoPlayer && g==0 && q!=0) {
					g = 2;
				}
				if (State.NeedsRedraw && g!=q) t = FlowState.RoundEnded;
				else RefreshWaitState();
			} else {
				ClearLabels();
				State.Matcher.ShowTalon(q,ref f);
				base.ProcessTurnEnd();
			}
		}
		/// <summary>
		/// Sums the per-suit counts from EvaluateSuits. Outside plain bidding, a total above 7 is
		/// trimmed by 2 or 1 when the zero and one suits hold few cards. level is
		/// Ring.TileForIndex(total-6), so a total of 8 maps index 2. focus is chosen only when
		/// level reaches the current phase; an equal level also requires attempts, and every other
		/// case gives -1.
		/// </summary>
		private bool AssessHand (bool bidding,out int focus,out ArrayList counts,out ArrayList discards,
		                 out TileMask level,out int total,bool exchange)
		{
			discards = new ArrayList();
			counts = new ArrayList();
			bool result = EvaluateSuits(bidding,ref counts,ref discards,exchange);
			total = 0;
			foreach (int count in counts)
				total+= count;
			bool selected = State.Selection==g;
			if (!bidding || selected || exchange) {
				if (total>7) {
					int firstZero,one,secondZero;
					FindZeroes(out firstZero,out one,out secondZero,counts);
					// The sum takes cards in up to two zero-count suits, plus cards in the
					// one-count suit minus 1. Example: no zero or one entries gives 0, and total
					// drops by 2.
					switch (CountInSuit(firstZero)+CountInSuit(secondZero)+(one==-1 ? 0 : CountInSuit(one)-1)) {
						case 0:
							total-= 2;
							break;
						case 1:
							--total;
							break;
					}
				}
			}
			level = Ring.TileForIndex(total-6);
			if (level!=TileMask.None
			    && State.Phase<=level && (State.Phase!=level ||
			                  State.HasAttempts))
				focus = MatchResolver.PickNext(MatchResolver.CollectMinimal(counts),i[g],v.A,State.Phase==level,bidding && !selected);
			else focus = -1;
			return result;
		}
		private void ClearLabels ()
		{
			// Empties both seat labels and repaints their boxes.
			for (int seat=1; seat!=3; ++seat) {
				State.Labels[seat-1] = "";
				Rectangle bounds = HintBounds(seat);
				Invalidate(bounds);
			}
			State.IsTimerRunning = false;
		}
		private void OnChoiceClosed (object sender,EventArgs args)
		{
			// In end states and the last round, closing the panel opens the exchange. Otherwise
			// the response round starts from the next seat.
			if (State.IsEndState || State.IsLastRound) {
				v.b = true;
				t = FlowState.Exchanging;
			} else {
				t = FlowState.Playing;
				State.IsWaiting = true;
				++g;
			}
			global::D.MainForm.Current.ScheduleStep();
		}
		protected override void LayoutInitial ()
		{
			// Opening positions: seat 0 at the bottom centre, seats 1 and 2 at the left and right
			// edges at mid-height.
			i[0].Arrange(new Point(248,Height-GameState.CardHeight-2),
			       1,0,0);
			int top = (Height-k.Height>>1) - GameState.CardHeight;
			i[1].Arrange(new Point(2,
			                 top),1,0,0);
			i[2].Arrange(new Point(496-GameState.CardWidth-2,top),1,
			       0,0);
			base.LayoutInitial();
		}
		private void OnBidChosen (object sender,EventArgs args)
		{
			++g;
			t = FlowState.Playing;
			global::D.MainForm.Current.ScheduleStep();
		}
		protected override void ReleaseResources ()
		{
			base.ReleaseResources();
			// Matcher is nulled after disposal; the Dispose in SessionState.Reset leaves the
			// reference in place.
			if (State.Matcher!=null) {
				State.Matcher.Dispose();
				State.Matcher = null;
			}
		}
		/// <summary>
		/// Walks the seats after a declaration. Reaching q ends the responses and opens the
		/// exchange, seat 0 answers through a dialog, and others decide in DecideResponse.
		/// </summary>
		bool StepResponse ()
		{
			t = FlowState.AwaitingDialog;
			if (g==n.Length)
				g = 0;
			if (q==g) {
				State.IsWaiting = false;
				t = FlowState.Exchanging;
				v.b = true;
				return false;
			} else if (g==0) {
				ShowChoice(true,true,true,new EventHandler(OnBidChosen));
				return true;
			}
			DecideResponse();
			return NextBidder;
		}
		/// <summary>
		/// Scores each suit from Matcher.Possible(g, seat, suit). An empty list adds 1 when the suit is
		/// not v.A and seat holds at least two v.A whose lowest is at most o.Queen. Otherwise the list
		/// earns a point for o.Ace and one each for the pairs o.Queen/o.King and o.King/o.Ace. For seats other
		/// than g those points are halved when 8 minus g's count is under seat's count plus q's.
		/// Example: 3 points halve to 1.
		/// </summary>
		private int CountStrength (int seat) {
			int strength = 0;
			for (int suit=1; suit<5; ++suit) {
				int points = 0;
				ArrayList ranks = State.Matcher.Possible(g,seat,suit);
				if (ranks.Count==0) {
					if (suit!=v.A
					    && i[seat].CountOf(v.A)>=2
					    && i[seat].Lowest(v.A).Rank<=o.Queen) ++strength;
				} else {
					if (ranks.Contains(o.Ace))
						++points;
					if (ranks.Contains(o.Queen) && ranks.Contains(o.King))
						++points;
					if (ranks.Contains(o.King) && ranks.Contains(o.Ace))
						++points;
					if (g!=seat) {
						ArrayList own = State.Matcher.Possible(g,g,suit);
						ArrayList declarer = State.Matcher.Possible(g,q,suit);
						if ((8-own.Count) < (ranks.Count+declarer.Count))
							points>>=1;
					}
					strength+= points;
				}
			}
			return strength;
		}
		private void DecideResponse ()
		{
			// With an aggressive roll, a supporting position or some strength adds a second seat's
			// strength before IsStrongEnough decides; a supporter also answers when
			// CountSureTricks falls under the phase weight. Without the roll, the seat right
			// before q needs above 1 through phase Four and above 0 after it, and other seats use
			// IsStrongEnough.
			int strength = CountStrength(g);
			TileMask response = TileMask.None;
			int next = g+1;
			if (next==n.Length) next = 0;
			bool twoPlayer = IsTwoPlayer;
			bool beforeDeclarer = next==q && !twoPlayer;
			bool supporting = State.Phase!=TileMask.Sixteen && q==0
				&& (IsTwoPlayer || (g==2 && State.Labels[0]==base.W((short)5)));
			if (RollAggressive && (supporting || strength>0)) {
				// When q is 0 this adds the other of seats 1 and 2; otherwise it adds seat 0.
				strength+= CountStrength(q==0 ? (g==1 ? 2 : 1) : 0);
				if (IsStrongEnough(strength,twoPlayer || State.Phase<TileMask.ThirtyTwo))
					response = TileMask.One;
				if (supporting && response==TileMask.None && CountSureTricks(false)<Ring.Weight(State.Phase))
					response = TileMask.One;
			} else if ((beforeDeclarer &&
			     ((State.Phase<=TileMask.Four && strength>1) ||
			      (State.Phase>TileMask.Four && strength>0))) ||
			    (!beforeDeclarer &&
			     IsStrongEnough(strength,State.Phase<TileMask.ThirtyTwo ||
			                base.RandomBelow(70)<n[g].Whist))) {
				response = TileMask.One;
			}
			SetBid(response);
		}
		/// <summary>
		/// Matcher.Loser may adjust target through the ref, and card is set only when Loser succeeds.
		/// </summary>
		private bool TryFollow (int rank,int suit,ref ColorPalette card)
		{
			int target = rank;
			if (State.Matcher.Loser(g,suit,d.Count,ref target)) {
				card = i[g].Find(suit,target);
				return true;
			}
			return false;
		}
		private bool IsSuitExhausted (int suit) {
			// True when e and g's hand together account for all o.Ace cards of suit.
			return e.CountOf(suit)+i[g].CountOf(suit)==o.Ace;
		}
		/// <summary>
		/// Mirror of FindLowerCard: scans Rank values upward from rank+1 to o.Ace.
		/// </summary>
		private ColorPalette FindHigherCard (int suit,int rank) {
			for (int higher=rank+1; higher<=o.Ace; ++higher) {
				if (HasCard(suit,higher))
					return i[g].Find(suit,higher);
			}
			return null;
		}
		private ColorPalette FindHigherCardOf (int suit, int rank, int seat)
		{
			Line hand = i[seat];
			for (int higher=rank+1; higher<=o.Ace; ++higher) {
				if (hand.Holds(suit,higher))
					return hand.Find(suit,higher);
			}
			return null;
		}
		private bool IsHandEmpty {
			get {
				return i[0].Count==0;
			}
		}
		/// <summary>
		/// Writes the middle half of each array. Example: a 16-byte array contributes bytes 4 to 11
		/// (offset 16&gt;&gt;1&gt;&gt;1 = 4, length 8).
		/// </summary>
		protected override object CombineBytes (object first,object second)
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			int half = ((byte[])first).Length>>1;
			stream.Write((byte[])first,half>>1,half);
			half = ((byte[])second).Length>>1;
			stream.Write((byte[])second,half>>1,half);
			return stream.ToArray();
		}
		protected override void ApplyHint ()
		{
			// Seat 0 is never played here. A stored analysis for a full 10-card hand plays its
			// SpareTile match first, and the snapshot is then discarded either way.
			if (g==0) return;
			Line hand = i[g];
			if (State.Snapshots[g-1]!=null
				&& hand.Count==State.MaxRounds) {
				ColorPalette spare = State.Snapshots[g-1].SpareTile;
				if (spare!=null) {
					ColorPalette card = hand.Find(spare.Suit,spare.Rank);
					if (card!=null)
						PlayCard(card,ref i[g]);
				}
			}
			State.Snapshots[g-1] = null;
			// The rest applies only when leading in phase All.
			if (d.Count>0) return;
			if (State.Phase!=TileMask.All) return;
			ColorPalette safe = null;
			bool beaten;
			Line beatenByLeader = new Line(),
				beatenByOther = new Line();
			// For each held suit, g's highest card is marked beaten when some other seat's lowest
			// card of that suit outranks it, and a copy lands in the list for seat 0 or for the
			// others. An unbeaten suit that others still hold becomes safe, but a second such suit
			// ends the method without a card.
			for (int suit=1; suit<5; ++suit) {
				beaten = false;
				if (hand.CountOf(suit)!=0) {
					ColorPalette highest = hand.Highest(suit);
					int holders = n.Length-1;
					for (int seat=0; seat<n.Length; ++seat) {
						if (g==seat) continue;
						if (i[seat].CountOf(suit)==0)
							--holders;
						else if (highest.Rank<i[seat].Lowest(suit).Rank) {
							beaten = true;
							ColorPalette copy = new ColorPalette(highest.Suit,highest.Rank);
							if (seat==0) {
								beatenByLeader.Add(copy);
								break;
							} else {
								beatenByOther.Add(copy);
								break;
							}
						}
					}
					if (!beaten && holders!=0) {
						if (safe!=null)
							return;
						safe = new ColorPalette(highest.Suit,highest.Rank);
					}
				}
			}
			beaten = beatenByLeader.Count!=0;
			if (beaten || beatenByOther.Count!=0) {
				// A safe suit shorter than 4 cards is led first; otherwise the first card beaten
				// by seat 0 is preferred over one beaten by another seat.
				if (safe!=null && hand.CountOf(safe.Suit)<4) {
					PlayCard(hand.Find(safe.Suit,safe.Rank),ref hand);
					return;
				}
				if (beaten)
					PlayCard(hand.Find(beatenByLeader[0].Suit,beatenByLeader[0].Rank),ref hand);
				else PlayCard(hand.Find(beatenByOther[0].Suit,beatenByOther[0].Rank),ref hand);
			}
		}
		/// <summary>
		/// Chooses a lead for g when d is empty, with a separate strategy for phase Sixteen, phase
		/// All and the remaining phases. When nothing is chosen, a card is picked from the hand as
		/// a whole.
		/// </summary>
		protected override void ChooseGuess (bool forced)
		{
			Line hand = i[g];
			ColorPalette choice = null;
			int next = NextPlayer(g);
			switch (State.Phase) {
				case TileMask.Sixteen: {
					int other = OtherPlayer,
						blockedSuit = 0;
					// When q is 0, MatchResolver gets first try through TryResolve and then
					// TryFindSingle.
					if (q==0
						&& (MatchResolver.TryResolve(ref i,g,ref choice) || MatchResolver.TryFindSingle(ref i,g,ref choice)))
						break;
					for (int suit=1; suit<5; ++suit) {
						ColorPalette lowest = hand.Lowest(suit);
						if (q==g) {
							if (lowest!=null && !IsSuitExhausted(suit) && TryFollow(lowest.Rank+1,suit,ref choice))
								break;
						} else {
							int declarerCount = i[q].CountOf(suit);
							if (declarerCount!=0) {
								int ownCount = hand.CountOf(suit),
									otherCount = i[other].CountOf(suit);
								int declarerLowest = i[q].Lowest(suit).Rank;
								if (ownCount!=0
								    && lowest.Rank<declarerLowest) {
									if (otherCount==0
									    || i[other].Lowest(suit).Rank<declarerLowest) {
										choice = lowest;
										break;
									}
									if (ownCount<=declarerCount && otherCount<ownCount) {
										choice = hand.Highest(suit);
										break;
									}
								}
								// When the other seat's lowest sits under q's lowest and g has
								// none of that suit, the suit is noted as blocked, and the loop
								// below then looks in other suits for a card just under the other
								// seat's highest.
								if (otherCount!=0
								    && i[other].Lowest(suit).Rank<declarerLowest) {
									if (ownCount==0) {
										blockedSuit = suit;
										break;
									} else if (otherCount<=declarerCount && ownCount<otherCount) {
										choice = hand.Highest(suit);
										break;
									}
								}
							}
						}
					}
					if (blockedSuit==0) break;
					for (int suit=1; choice==null && suit<5; ++suit) {
						if (suit == blockedSuit) continue;
						if (hand.Lowest(suit)!=null && i[q].Lowest(suit)!=null
						    && i[other].Lowest(suit)!=null)
							choice = FindLowerCard(suit,i[other].Highest(suit).Rank);
					}
					break;
				}
				case TileMask.All: {
					int opponent = g==1 ? 2 : 1;
					ArrayList candidates = global::D.CardTable.Numbers(State.Matcher.Suits);
					for (int suit=1; suit<5; ++suit) {
						ColorPalette lowest = hand.Lowest(suit);
						if (lowest==null)
							candidates.Remove(suit);
						else {
							ColorPalette leaderLowest = i[0].Lowest(suit);
							// A singleton under seat 0's lowest of the same suit is led at once.
							if (leaderLowest!=null && hand.CountOf(suit)==1 && lowest.Rank<leaderLowest.Rank) {
								choice = lowest;
								break;
							}
							ArrayList leaderRanks = State.Matcher.Possible(g,0,suit);
							int leaderCount = leaderRanks.Count;
							if (IsTwoPlayer) {
								if (leaderCount==0)
									continue;
								// At a two-player table, g's lowest is led only when it is below
								// the last entry of the seat-0 list the Matcher holds.
								if (lowest.Rank>=(int)leaderRanks[leaderCount-1])
									continue;
								choice = lowest;
								break;
							}
							ArrayList opponentRanks = State.Matcher.Possible(g,opponent,suit);
							if (leaderCount==0 && opponentRanks.Count==0)
								candidates.Remove(suit);
							else if (TryFollow(lowest.Rank+1,suit,ref choice))
								break;
						}
					}
					if (choice==null && !IsTwoPlayer && candidates.Count!=0)
						choice = i[g].Lowest((int)candidates[RandomBelow(candidates.Count)]);
					break;
				}
				default: {
					// When g is q: lead the highest v.A when nobody holds a higher one and fewer
					// than two seats are void in it. Otherwise check every other suit with
					// IsExposed in both seat orders, and when none is exposed take a suit from
					// Matcher.LowWinners or a Matcher.Winner pick.
					if (g==q) {
						ArrayList others = AllPlayers;
						others.Remove(q);
						bool safe = true;
						int voids = 0;
						if (hand.CountOf(v.A)>0) {
							ColorPalette highestTrump = hand.Highest(v.A);
							foreach (int seat in others) {
								ColorPalette theirs = i[seat].Highest(v.A);
								if (theirs==null)
									++voids;
								else if (theirs.Rank>highestTrump.Rank) {
									safe = false;
									break;
								}
							}
							if (safe && voids<2) {
								choice = highestTrump;
								break;
							}
						}
						safe = true;
						int after = NextPlayer(next);
						bool noTrump = hand.CountOf(v.A)==0;
						for (int suit=1; suit<5; ++suit) {
							if (suit!=v.A) {
								int count = hand.CountOf(suit);
								if (count!=0) {
									choice = hand.Lowest(suit);
									if (IsExposed(after,next,
									         suit,choice,count,noTrump)
									    || IsExposed(next,after,
									            suit,choice,count,noTrump)) {
										safe = false;
										break;
									}
								}
							}
						}
						if (safe) {
							choice = null;
							ArrayList free = new ArrayList();
							State.Matcher.LowWinners(g,ref free);
							free.Remove(v.A);
							if (free.Count!=0) {
								choice = hand.Lowest((int)free[0]);
							} else {
								for (int suit=1; suit<5; ++suit) {
									if (suit!=v.A) {
										ColorPalette highest = hand.Highest(suit);
										if (highest!=null) {
											int rank = highest.Rank - 1;
											if (State.Matcher.Winner(g,v.A,0,suit,ref rank,true)) {
												choice = hand.Find(suit,rank);
												break;
											}
										}
									}
								}
							}
						}
					} else {
						if (q==0) {
							bool safe = true;
							// When q is 0, next is set to seat 1. A suit whose lowest lies under
							// q's lowest while next holds none of it but holds v.A ends the search
							// with that card, provided q has no v.A or holds one above next's
							// highest.
							if (next==q) next = 1;
							for (int suit=1; suit<5; ++suit) {
								if (suit==v.A) continue;
								if (hand.CountOf(suit)==0) continue;
								choice = hand.Lowest(suit);
								ColorPalette declarerLowest = i[q].Lowest(suit);
								ColorPalette nextTrump = i[next].Lowest(v.A);
								ColorPalette declarerTrump = i[q].Highest(v.A);
								if (nextTrump!=null && i[next].CountOf(suit)==0
									&& declarerLowest!=null && choice.Rank<declarerLowest.Rank) {
									if (declarerTrump==null || declarerTrump.Rank>nextTrump.Rank) {
										safe = false;
										break;
									}
								}
							}
							if (!safe)
								break;
							choice = null;
						}
						if (hand.CountOf(v.A)>0) {
							ColorPalette highestTrump = hand.Highest(v.A);
							if (i[q].CountOf(v.A)!=0
							    && i[q].Highest(v.A).Rank<highestTrump.Rank) {
								choice = highestTrump;
								break;
							}
						}
						int other = OtherPlayer;
						for (int suit=1; suit<5 && choice==null; ++suit) {
							if (i[q].CountOf(suit)<1) continue;
							// Card 7 paired with card 6 in this hand, or split with the other seat
							// holding more than one, leads the highest; a longer suit with such a
							// split leads the lowest.
							if ((hand.Holds(suit,7) && (i[other].Holds(suit,6)
							     && i[other].CountOf(suit)>1 || hand.Holds(suit,6)))
							    || (hand.Holds(suit,6) && i[other].Holds(suit,7)
							        && i[other].CountOf(suit)>1))
								choice = hand.Highest(suit);
							else if (hand.CountOf(suit)>1) {
								if ((hand.Holds(suit,7)
								     && i[other].Holds(suit,6))
								    || (hand.Holds(suit,6)
								        && i[other].Holds(suit,7)))
									choice = hand.Lowest(suit);
							}
						}
						if (choice==null) {
							for (int suit=1; suit<5 && choice==null; ++suit) {
								ColorPalette lowest = hand.Lowest(suit);
								if (lowest==null) continue;
								ColorPalette otherHighest = i[other].Highest(suit);
								ColorPalette declarerHighest = i[q].Highest(suit);
								int otherTrumps = i[other].CountOf(v.A);
								if (declarerHighest==null) {
									choice = lowest;
									break;
								} else if (otherHighest==null) {
									if (otherTrumps==0)
										choice = FindHigherCard(suit,declarerHighest.Rank);
								} else if (q==(g==2 ? 0 : g+1)) {
									ColorPalette declarerLowest = i[q].Lowest(suit);
									ColorPalette otherLowest = i[other].Lowest(suit);
									if (declarerHighest.Rank<otherHighest.Rank && declarerLowest.Rank<otherLowest.Rank
										&& !ReferenceEquals(declarerHighest,declarerLowest) || lowest.Rank>declarerHighest.Rank)
										choice = lowest;
								} else {
									ColorPalette highest = hand.Highest(suit);
									if (highest.Rank>declarerHighest.Rank)
										choice = highest;
								}
							}
						}
					}
					break;
				}
			}
			// pool counts the cards not of v.A unless every card is v.A. A pick that lands at or
			// after the v.A run is moved, so the run is skipped.
			if (choice==null) {
				int pool = hand.Count;
				int trumps = hand.CountOf(v.A);
				if (trumps!=pool) pool-= trumps;
				int pick = RandomBelow(pool);
				choice = hand[pick];
				if (pool!=hand.Count) {
					int trumpStart = hand.IndexOf(hand.Highest(v.A));
					bool isTrump = choice.Suit==v.A;
					if (!isTrump && trumpStart<pick)
						choice = hand[pick+trumps];
					else if (isTrump) {
						int offset = pick+1-trumpStart;
						pick = hand.IndexOf(hand.Lowest(v.A));
						choice = hand[pick+offset];
					}
				}
			}
			PlayCard(choice,ref hand);
		}
		/// <summary>
		/// Always false at two-player tables, and for phase Two with v.A 1. Otherwise a non-empty
		/// message plus a matching timer or label state for seats 1 and 2 turns the hint on.
		/// </summary>
		public bool ShouldHint (TileMask phase) {
			if (IsTwoPlayer ||
			    (v.A==1 && phase==TileMask.Two))
				return false;
			string accepted = base.W((short)5);
			if (State.Message!="") {
				if ((State.IsTimerRunning
				     && ((h<2 && g==1)
				         || (g==2 && h==2)))
				    || ((State.Labels[1]==accepted
				         && h==g
				         && g==1)
				       || (g==2
				           && State.Labels[0]==accepted
				           && h>0))) {
					return true;
				}
			}
			return false;
		}
		public bool ShouldHintFor (TileMask phase,int focus,int index)
		{
			// Applies only with three players and exactly one side label equal to text 5. It then
			// hints when focus equals v.A and index maps to phase, with index at most 4, except
			// for phase Two, focus 1, index 0.
			string accepted = base.W((short)5);
			if (!IsTwoPlayer) {
				if ((State.Labels[1]==accepted && State.Labels[0]=="" && (h==2 || h==0))
				    || (State.Labels[1]=="" && State.Labels[0]==accepted && h==0)) {
					if (v.A==1 && phase==TileMask.Two && focus==1 && index==0)
						return false;
					if (v.A==focus && phase==Ring.TileForIndex(index) && index<=4)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Discards two cards from g's hand into e at index RandomBelow(e.Count). With a stored analysis, its
		/// group or pool is discarded and its result announced; otherwise AssessHand and
		/// TryScoreBid choose. The hand is then re-laid out and repainted.
		/// </summary>
		private void Exchange ()
		{
			HandAnalyzer snapshot = State.Snapshots[g-1];
			TileMask phase = State.Phase;
			int focus = v.A;
			int value = 6;
			if (snapshot!=null) {
				if (phase!=TileMask.Sixteen)
					if (!(v.A==0 && phase==snapshot.Result)) {
						if (phase<snapshot.Result)
							focus = 0;
						else
							--focus;
						int weight = 0;
						int suit = focus+1;
						int best = i[g].Strength(suit,ref weight);
						while (suit<5) {
							int score = snapshot.Scores[suit],
								current = snapshot.Scores[focus];
							int candidate = suit==4 ? 0 : i[g].Strength(suit+1,ref weight);
							if (score>current
								|| (score==current &&
								    suit!=4 && best<candidate)) {
								focus = suit;
								best = candidate;
							}
							++suit;
						}
						focus = focus==4 ? 0 : focus+1;
					}
				phase = State.Phase = snapshot.Result;
				value = snapshot.BestScore;
				// Groups are indexed with focus 0 stored in slot 4 and focus n in slot n-1.
				Line discards = phase==TileMask.Sixteen ? snapshot.Pool : (Line)snapshot.Groups[focus==0?4:focus-1];
				foreach (ColorPalette card in discards) {
					ColorPalette held = i[g].Find(card.Suit,card.Rank);
					i[g].Remove(held);
					e.Insert(RandomBelow(e.Count),held);
				}
				Announce(snapshot.Result,focus,value);
			} else {
				ArrayList counts, picks;
				AssessHand(false,out focus,out counts,out picks,
						out phase,out value,false);
				// Outside Sixteen the picks from AssessHand are dropped. When no valid focus or a
				// lower level came out and TryScoreBid fails too, the current phase and focus are
				// kept and value -1 leaves the message unchanged.
				if (State.Phase!=TileMask.Sixteen) {
					picks.Clear();
					if ((focus==-1 || phase<State.Phase)
					    && !TryScoreBid(out phase,out focus,out value,true,
							ref picks)) {
						focus = v.A;
						phase = State.Phase;
						value = -1;
					} else {
						int firstZero,one,secondZero;
						FindZeroes(out firstZero,out one,out secondZero,counts);
						// Empty suits are stripped first, then suits in rising count order, never
						// the announced focus, until two picks exist.
						if (CollectDiscards(firstZero,ref picks) && CollectDiscards(secondZero,ref picks))
							for (int rank=1; rank<=o.Ace; ++rank) {
								int index = counts.IndexOf(rank);
								if (index!=-1 && index+1!=focus) {
									if (!CollectDiscards(index,ref picks))
										break;
								}
							}
					}
					Announce(phase,focus,value);
				} else {
					// In Sixteen, -1 entries left by cards not found are removed before topping
					// up.
					while (picks.IndexOf(-1)!=-1)
						picks.Remove(-1);
				}
				bool ascending = State.Phase!=TileMask.Sixteen;
				int cardRank = ascending ? 1 : o.Ace;
				int cardSuit = 1;
				// The top-up takes one card per suit, skipping v.A, going through ranks upward
				// from 1, or downward from o.Ace in Sixteen.
				while (picks.Count<2) {
					ColorPalette card = null;
					if (cardSuit!=v.A)
						card = i[g].Find(cardSuit,cardRank);
					if (card!=null) {
						int index = i[g].IndexOf(card);
						if (!picks.Contains(index))
							picks.Add(index);
					}
					if (++cardSuit>4) {
						cardSuit = 1;
						if (ascending)
							++cardRank;
						else --cardRank;
					}
				}
				// Removing the higher index first keeps the lower index pointing at the same card.
				picks.Sort();
				int high = (int)picks[1];
				int low = (int)picks[0];
				picks.Clear();
				picks.Add(high);
				picks.Add(low);
				foreach (int index in picks) {
					ColorPalette card = i[g][index];
					i[g].Remove(card);
					e.Insert(RandomBelow(e.Count),card);
				}
			}
			ResetPlaces(i[g].Count,ref i[g]);
			// Repaints from the first card slot to slot 10 so the discarded positions are cleared.
			Invalidate(Rectangle.Union(new Rectangle(
				i[g].PlaceOf(0),
				new Size(GameState.CardWidth,GameState.CardHeight)),
				new Rectangle(
				i[g].PlaceOf(State.MaxRounds),
				new Size(GameState.CardWidth,GameState.CardHeight))));
		}
		public void SetText (short textId,bool clear)
		{
			// clear empties w instead of loading text textId.
			this.w = clear ? "" : base.W(textId);
		}
		public void SetStateAndShow (TileMask phase)
		{
			// Seat 0's own announcement: writes slot 0 and sets the step with focus 0.
			State.Sequence.SetSlot(0,phase);
			State.Message = base.W((short)1);
			SetCurrentStep(0,phase);
		}
		private void Pass ()
		{
			// Passing also drops any stored analysis for this seat.
			State.Snapshots[g-1] = null;
			SetBid(TileMask.None);
		}
		/// <summary>
		/// Two strategies, chosen by a stored analysis or a roll of RandomBelow(100) within n[g].Boldness.
		/// HandAnalyzer decides pass, raise or match against the current phase. Otherwise
		/// AssessHand, with TryScoreBid as a fallback, decides. Every non-passing path ends in
		/// Announce, and the first seat to get that far is stored in Selection.
		/// </summary>
		private void Bid (bool last)
		{
			TileMask phase;
			int focus;
			int value;
			bool declared = false;
			InvalidateHint();
			bool hinted = ShouldHint(State.Phase);
			bool hasSnapshot = State.Snapshots[g-1]!=null;
			if (hasSnapshot || base.RandomBelow(100)<=n[g].Boldness) {
				HandAnalyzer analysis = !hasSnapshot ? new HandAnalyzer(i,f,g,h==g,
						State.Phase<TileMask.Sixteen) : State.Snapshots[g-1];
				phase = analysis.Result;
				value = analysis.BestScore;
				focus = analysis.BestSeat;
				if (State.Phase==TileMask.Sixteen) {
					if (phase>State.Phase) {
						Announce(phase,focus,value);
						return;
					} else {
						Pass();
						return;
					}
				}
				// An early strong leading seat may open at one step above the analysis, Two in the
				// first stage and Four after it, with value raised by one.
				if (!State.IsFirstStage && phase==TileMask.Two
				    || State.IsFirstStage && value==5) {
					if (HandAnalyzer.IsLeadingSeat(i,g,IsTwoPlayer)) {
						if (State.Phase==TileMask.None
						    && ((g==2 && h==0)
						        || (h==2 && g==1))
						    || IsTwoPlayer && h==0 && g==1) {
							Announce(State.IsFirstStage ? TileMask.Two : TileMask.Four,focus,++value);
							return;
						}
					}
				}
				if (phase==TileMask.None || (!State.IsFirstStage && phase<TileMask.Four)
				    || (phase<State.Phase || (phase==State.Phase
				                  && ((v.A==0
				                       && (!hinted || v.A!=focus))
				                      || (!hinted && focus==v.A)
				                      || (focus!=0 && focus<v.A))))
				  ) {
					Pass();
					return;
				}
				State.Snapshots[g-1] = analysis;
				declared = phase==TileMask.Sixteen && State.Phase<TileMask.Sixteen;
				if (!declared && !hinted && State.Phase!=TileMask.None) {
					// Without a hint, the bid only matches the current phase: either the phase
					// weight minus 5 with focus 1, or the next focus, with 5 wrapping to 0.
					if (phase>State.Phase && v.A==0) {
						phase = Ring.TileForIndex(Ring.Weight(State.Phase)-5);
						focus = 1;
					} else {
						phase = State.Phase;
						focus = v.A+1;
						if (focus==5)
							focus = 0;
					}
					value = Ring.Weight(phase);
				}
			} else {
				ArrayList counts, discards;
				// In Sixteen or ThirtyTwo, a hand accepted without any discards announces
				// SixtyFour directly.
				if (State.Phase==TileMask.Sixteen || State.Phase==TileMask.ThirtyTwo) {
					if (AssessHand(false,out focus,out counts,out discards,
					   out phase,out value,false) && discards.Count==0) {
						Announce(TileMask.SixtyFour,0,0);
						return;
					}
				}
				declared = AssessHand(true,out focus,out counts,out discards,out phase,out value,last || RollAggressive);
				if (focus==-1) {
					if (!declared || State.Phase>=TileMask.Sixteen) {
						if (base.RandomBelow(100)<=n[g].Caution
						    || !TryScoreBid(out phase,out focus,out value,hinted,ref discards)) {
							SetBid(TileMask.None);
							return;
						}
					}
				}
			}
			// With a hint the current phase is repeated and labelled with text 7. An opening bid
			// with nothing on the table defaults to Two, focus 1, value 6.
			if (phase!=TileMask.Sixteen && (hinted || (State.Phase==TileMask.None
			     && State.Selection==-1))) {
				if (hinted) {
					Announce(State.Phase,v.A,-1);
					State.Labels[g-1] = base.W((short)7);
					Invalidate(HintBounds(g));
				} else Announce(TileMask.Two,1,6);
			} else if (!declared || phase>TileMask.Sixteen && focus!=-1)
				Announce(phase,focus,value);
			else
				Announce(TileMask.Sixteen,0,0);
			if (State.Selection==-1)
				State.Selection = g;
		}
		/// <summary>
		/// True in phase All while e holds fewer than (n.Length+1)*2 cards, so 6 with n.Length 2.
		/// </summary>
		private bool IsEarlyPlay
		{
			get
			{
				return State.Phase==TileMask.All
				       && e.Count<((n.Length+1)<<1);
			}
		}
		/// <summary>
		/// Called each step; a true result means waiting for the player.
		/// </summary>
		protected override bool UpdateFrame ()
		{
			if (State.Focus!=-1)
				return StepBidding();
			if (State.IsWaiting)
				return StepResponse();
			if (State.Phase==TileMask.All) {
				if (d.Count==0) {
					// When no card is on d, f's first card is played before any seat chooses.
					if (f.Count!=0) {
						PlayCard(f[0],ref this.f);
						RefreshWaitState();
						return t==FlowState.AwaitingPlayer;
					}
					// A roll of RandomBelow(100) at least n[g].Caution lets ApplyHint lead; ChooseGuess runs only
					// if d is still empty afterwards.
					if (base.RandomBelow(100)>=n[g].Caution)
						ApplyHint();
					if (d.Count==0)
						ChooseGuess(true);
				} else ComputeSelection();
				// g wraps at n.Length here, whereas AdvanceTurn wraps at SlotCount.
				if (++g==n.Length)
					g = 0;
				System.Threading.Thread.Sleep(50);
				if (IsTableFull) {
					CloseTrick();
					return false;
				}
				return ResolveWait(IsTableOpen,false);
			}
			bool result = base.UpdateFrame();
			// After the base step, a pending redraw ends the round so StartRound can reveal the
			// hands.
			if (State.NeedsRedraw) {
				t = FlowState.RoundEnded;
				return false;
			}
			return ResolveWait(d.Count!=SlotCount,result);
		}
		protected override bool HandleClick (MouseEventArgs e)
		{
			// Clicks count only for seat 0, through the base handler, or for seat State.Rounds,
			// when J hits a card in that seat's hand.
			if (!CanInteract)
				return false;
			return g==0 && base.HandleClick(e) ||
			       (g==State.Rounds
			        && i[State.Rounds].Click(e.X,e.Y)!=0);
		}
		/// <summary>
		/// f is offered as the kitty only on an aggressive roll. The result is accepted when its
		/// phase beats the current one, or ties it with v.A non-zero and v.A below focus, or equal
		/// to focus when allowEqual is set.
		/// </summary>
		private bool TryScoreBid (out TileMask phase,out int focus, out int score,bool allowEqual,ref ArrayList picks)
		{
			Line kitty = RollAggressive ? this.f : null;
			MatchResolver.ScoreCandidates(ref i,g,ref kitty,out score,out focus,ref picks);
			phase = Ring.TileForIndex(score-6);
			return phase!=TileMask.None && (phase>State.Phase ||
			   (phase==State.Phase && (v.A!=0 && (v.A<focus ||
			                   (allowEqual && v.A==focus)))));
		}
		/// <summary>
		/// Counts seat 0's cards per suit from card 8 down. While the longer of seats 1 and 2 still
		/// has guards, each missing rank consumes the next lower held card, which the loop's
		/// decrement skips, and each step uses up a guard. Example: holding 8, 6 and 5 with 2
		/// guards counts 8, gives up 6 for 7, then counts 5, so 2.
		/// </summary>
		private int CountSureTricks (bool strict)
		{
			int sure = 0;
			for (int suit=1; suit<5; ++suit) {
				int guarded = Max(i[2].CountOf(suit),i[1].CountOf(suit));
				for (int rank=8; rank>0; --rank) {
					if (guarded>0) {
						if (i[0].Holds(suit,rank))
							++sure;
						else rank = FindHeldRank(rank-1,suit);
						--guarded;
					} else if (i[0].Holds(suit,rank))
						++sure;
				}
			}
			return sure;
		}
		private int FindHeldRank (int from,int suit) {
			// Returns the highest rank from `from` down that seat 0 holds, or 0.
			for (int rank = from;rank!=0;--rank)
				if (i[0].Holds(suit,rank))
					return rank;
			return 0;
		}
		/// <summary>
		/// Scoring must come before ResetLayout, because State.Reset overwrites the Phase that
		/// ScoreRound switches on.
		/// </summary>
		private bool EndRound() {
			ScoreRound();
			Scoreboard.BalanceScores();
			ResetLayout();
			GatherDeck();
			for (int seat=1; seat<3; ++seat)
				State.Labels[seat-1] = "";
			return base.CanFinish();
		}
		protected override bool IsComplete
		{
			get
			{
				// Early play completes a trick at n.Length+1 cards, and later phase-All tricks at
				// n.Length once e reached (n.Length+1)*2. Other phases defer to the base, and
				// phase All is otherwise never complete.
				if (!IsEarlyPlay
				    || d.Count!=n.Length+1) {
					if (State.Phase!=TileMask.All
					    || d.Count!=n.Length
					    || e.Count<((n.Length+1)<<1))
						return State.Phase!=TileMask.All && base.IsComplete;
				}
				return true;
			}
		}
		protected override ArrayList InitialSlots
		{
			get {
				ArrayList slots = new ArrayList();
				ArrayList row = new ArrayList();
				// Both entries of slots are the same row list object.
				row.Add(0x20);
				slots.Add(row);
				slots.Add(row);
				return slots;
			}
		}
		private bool RollAggressive {
			get {
				// Every read draws a new base.RandomBelow(100), so two reads in one decision can disagree.
				return base.RandomBelow(100)<n[g].Boldness;
			}
		}
		private bool IsBeforeDeclarer {
			get {
				// True when q is the seat immediately before g in the order 0, 1, 2: g 0 with q 2,
				// g 1 with q 0, g 2 with q 1.
				switch (g) {
					case 0:
						return q==2;
					case 1:
						return q==0;
					default:
						return q==1;
				}
			}
		}
		protected override int SlotCount {
			get {
				return 3;
			}
		}
		private bool IsTwoPlayer {
			get {
				return n.Length==PlayerCount;
			}
		}
		private bool PrefersHigh
		{
			get
			{
				// Needs at least two cards on d. result is true when d[1] has d[0]'s Suit with a
				// higher Rank, or is v.A while d[0] is not; it is inverted unless IsBeforeDeclarer.
				ColorPalette first = d[0];
				ColorPalette second = d[1];
				bool result = first.Suit==second.Suit
				           && first.Rank<second.Rank
				           ||
				           first.Suit!=v.A
				           && second.Suit==v.A;
				return IsBeforeDeclarer
				       ? result : !result;
			}
		}
		protected override int PlayerCount {
			get {
				return 2;
			}
		}
		private bool CanInteract {
			get {
				TileMask opening = State.Sequence.GetSlot(0);
				// g 0 may act once slot 0 holds at least One or in phase All, and the Rounds seat
				// may act when slot 0 is exactly One.
				return g==0 && (opening>=TileMask.One || State.Phase==TileMask.All)
				       || g==State.Rounds && opening==TileMask.One;
			}
		}
		private ArrayList AllPlayers {
			get {
				// Each read builds a new list with 0 in front, so callers may remove seats from it
				// freely.
				ArrayList seats = global::D.CardTable.Numbers(PlayerCount);
				seats.Insert(0,0);
				return seats;
			}
		}
		private int NextPlayer (int seat)
		{
			int next = seat+1;
			if (next==i.Length) return 0;
			return next;
		}

		/// <summary>
		/// True when trumper holds v.A and none of suit, and either noTrump is set or holder's
		/// lowest outranks card or holder has fewer than count cards of suit.
		/// </summary>
		private bool IsExposed(int holder,int trumper,
			int suit,ColorPalette card,int count,bool noTrump)
		{
			ColorPalette lowest = i[holder].Lowest(suit);
			return i[trumper].CountOf(v.A)!=0 && i[trumper].CountOf(suit)==0
				&& (noTrump || (lowest!=null && (lowest.Rank>card.Rank
										|| i[holder].CountOf(suit)<count)));
		}
		#endregion // private methods
	}
}
