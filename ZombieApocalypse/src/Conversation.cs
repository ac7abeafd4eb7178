using System;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Talking, as a candidate of the survivor (and some zombie) goals. A character says the
	/// speeches queued for it (Character.PushQueuedSpeech, from story events, replies and the
	/// player's choices): it walks up to the listener when out of range, speaks (SpeakToTarget)
	/// and waits for the listener's reply (WaitForTargetToReply). Spoken to, it faces the speaker
	/// and queues its reply, or, for the character the player controls, waits for the player to
	/// pick one (PlayerChooseReply; the HUD queues the choice). The goal's target is the conversation partner.
	/// </summary>
	public class Conversation : StateMachineGoal
	{
		/// <summary>
		/// A queued speech that could not be said (busy, listener out of reach) is tried again
		/// after this long.
		/// </summary>
		static TimeSpan RetryTime = TimeSpan.FromSeconds(5);

		/// <summary>
		/// How long to wait for the player to pick a reply.
		/// </summary>
		static TimeSpan PlayerReplyTime = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Speaking range (tiles) of speeches that give none.
		/// </summary>
		static int DefaultSpeechRange = 5;

		/// <summary>
		/// Our last speech, while waiting for the partner to reply to it.
		/// </summary>
		public Speech LastSpeechToReplyTo;
		public string LastSpeechToReplyToText;

		/// <summary>
		/// Someone is talking to us.
		/// </summary>
		Character _listeningTo;
		/// <summary>
		/// A speech said to a player character, waiting for the player's reply.
		/// </summary>
		Speech _playerReplyTo;
		Character _playerReplyToSpeaker;
		TimeSpan _playerReplyStartTime;

		public Conversation()
		{
		}

		public override GoalType GetGoalType()
		{
			return GoalType.Conversation;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.LastSpeechToReplyTo);
			reflector.Add(ref this.LastSpeechToReplyToText);
			reflector.Add(ref _listeningTo);
			reflector.Add(ref _playerReplyTo);
			reflector.Add(ref _playerReplyToSpeaker);
			reflector.Add(ref _playerReplyStartTime);
		}

		#region State queries (Cursor)
		public bool IsSpeaking()
		{
			return this.Active && this.SubGoal is SpeakToTarget && !this.SubGoal.Finished;
		}

		public bool IsWaitingForReply()
		{
			return this.Active && this.SubGoal is WaitForTargetToReply && !this.SubGoal.Finished;
		}

		public bool IsWaitingForPlayerToSelectAReply()
		{
			return this.Active && this.SubGoal is PlayerChooseReply && !this.SubGoal.Finished;
		}

		/// <summary>
		/// The conversation can be skipped while c says something skippable.
		/// </summary>
		public bool IsSkippable(Character c)
		{
			return c != null && c.IsSpeechSkippable();
		}
		#endregion

		#region Choosing what to do
		/// <summary>
		/// The first queued speech that may be tried now, or -1.
		/// </summary>
		static int FindSpeechToSay(Character character)
		{
			for (int i = 0; i < character.QueuedSpeeches.Count; i++)
			{
				QueuedSpeech queued = character.QueuedSpeeches[i];
				if (queued.LastFailedAttemptTime != TimeSpan.Zero && Session.Instance.Time - queued.LastFailedAttemptTime < RetryTime)
					continue;
				return i;
			}
			return -1;
		}

		public override bool IsPossible(Character character, Goal parent)
		{
			if (!character.Alive)
				return false;
			// A conversation under way goes on (also between two of its steps).
			if (this.Active && !this.Finished && this.SubGoal != null)
				return true;
			if (_listeningTo != null || _playerReplyTo != null)
				return true;
			return FindSpeechToSay(character) != -1;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			Goal next = CalcNextStep(character, parent);
			if (next != null)
				SetSubGoal(character, parent, next);
			else
				this.Finished = true;
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			this.LastSpeechToReplyTo = null;
			this.LastSpeechToReplyToText = null;
			base.OnDeactivate(character, parent);
		}

		void SetPartner(Character character, Goal parent, Character partner)
		{
			SetTarget(character, parent, partner != null ? character.GetOrCreateTarget(partner) : null);
		}

		Goal CalcNextStep(Character character, Goal parent)
		{
			this.LastSpeechToReplyTo = null;
			this.LastSpeechToReplyToText = null;

			// Our own speeches first: a reply we queued comes before listening on.
			int index = FindSpeechToSay(character);
			if (index != -1)
			{
				QueuedSpeech queued = character.QueuedSpeeches[index];
				Character listener = queued.Target;
				if (listener != null && (!listener.Alive || listener.Deleted))
				{
					// Nobody to say it to any more.
					character.PopQueuedSpeech(queued.Speech, listener);
					return CalcNextStep(character, parent);
				}

				SetPartner(character, parent, listener);
				if (listener != null && !queued.Speech.CanTalkOutOfRange && !IsInRange(character, listener, queued.Speech))
					return new MoveAdjacentToTarget(queued.Speech.Run ? MovementType.Run : MovementType.Walk);
				return new SpeakToTarget(queued.Speech);
			}

			if (_playerReplyTo != null && _playerReplyToSpeaker != null)
			{
				SetPartner(character, parent, _playerReplyToSpeaker);
				_playerReplyStartTime = Session.Instance.Time;
				return new PlayerChooseReply(_playerReplyTo);
			}

			if (_listeningTo != null)
			{
				SetPartner(character, parent, _listeningTo);
				return new WaitAndFaceTarget(TimeSpan.FromSeconds(60));
			}

			return null;
		}

		static bool IsInRange(Character character, Character listener, Speech speech)
		{
			int range = speech.Range > 0 ? speech.Range : DefaultSpeechRange;
			return character.Tile.GetDistSquared(listener.Tile) <= range * range;
		}

		public override void Update(Character character, Goal parent)
		{
			// The speaker fell silent (or died) without finishing to us.
			if (_listeningTo != null && (_listeningTo.Speaking == null || !_listeningTo.Alive))
				_listeningTo = null;

			// The player picked a reply (queued for us): stop waiting for the choice.
			if (this.SubGoal is PlayerChooseReply && !this.SubGoal.Finished)
			{
				if (FindSpeechToSay(character) != -1 || Session.Instance.Time - _playerReplyStartTime >= PlayerReplyTime)
				{
					_playerReplyTo = null;
					_playerReplyToSpeaker = null;
					this.SubGoal.Finished = true;
				}
			}
			// The partner started (or finished) replying before our wait began, so the wait would
			// never hear it start.
			else if (this.SubGoal is WaitForTargetToReply && !this.SubGoal.Finished && this.SubGoal.GetTargetCharacter() != null
				&& (_listeningTo == this.SubGoal.GetTargetCharacter() || _playerReplyToSpeaker == this.SubGoal.GetTargetCharacter()))
			{
				this.SubGoal.Finished = true;
			}
			// Listening, and now have something to say ourselves.
			else if (this.SubGoal is WaitAndFaceTarget && !(this.SubGoal is WaitForTargetToReply) && !this.SubGoal.Finished)
			{
				if (_listeningTo == null || FindSpeechToSay(character) != -1)
					this.SubGoal.Finished = true;
			}
			base.Update(character, parent);
		}

		protected override Goal GetNextSubGoal(Character character, Goal parent)
		{
			MoveAdjacentToTarget move = this.SubGoal as MoveAdjacentToTarget;
			if (move != null)
			{
				int index = FindSpeechToSay(character);
				if (index != -1)
				{
					QueuedSpeech queued = character.QueuedSpeeches[index];
					if (!move.Success)
					{
						// Could not get there: try again later.
						character.SetQueuedSpeechLastFailedAttemptTime(queued.Speech, queued.Target, Session.Instance.Time);
						return CalcNextStep(character, parent);
					}
					return new SpeakToTarget(queued.Speech);
				}
				return CalcNextStep(character, parent);
			}

			SpeakToTarget speak = this.SubGoal as SpeakToTarget;
			if (speak != null)
			{
				Character listener = speak.GetTargetCharacter();
				if (speak.ListenerWillReply && listener != null)
				{
					this.LastSpeechToReplyTo = speak.Speech;
					this.LastSpeechToReplyToText = speak.SpeechText;
					return new WaitForTargetToReply(speak.Speech, speak.SpeechText);
				}

				if (!speak.WasSaid && speak.Speech != null)
				{
					// Not said (someone more important was talking): a queued speech is tried
					// again later.
					character.SetQueuedSpeechLastFailedAttemptTime(speak.Speech, listener, Session.Instance.Time);
					return CalcNextStep(character, parent);
				}

				// No reply coming: the speech may say what follows instead.
				if (listener != null && speak.Speech != null)
				{
					Speech noReply = StoryManager.Instance.GetNoReply(character, listener, speak.Speech);
					if (noReply != null)
						character.PushQueuedSpeech(noReply, listener);
				}
				return CalcNextStep(character, parent);
			}

			return CalcNextStep(character, parent);
		}
		#endregion

		#region Being spoken to
		public override void OnSpokenToStarted(Character character, Goal parent, Character speaker, Speech speech)
		{
			base.OnSpokenToStarted(character, parent, speaker, speech);
			_listeningTo = speaker;

			// The partner has started replying: our wait is over.
			if (this.SubGoal is WaitForTargetToReply && this.SubGoal.GetTargetCharacter() == speaker)
				this.SubGoal.Finished = true;
		}

		/// <summary>
		/// Decides the reply: a player character lets the player choose, anyone else queues the
		/// best reply the story has. Returns true if a reply will come.
		/// </summary>
		public override bool OnSpokenToFinished(Character character, Goal parent, Character speaker, Speech speech, bool interrupted, Speech cont)
		{
			base.OnSpokenToFinished(character, parent, speaker, speech, interrupted, cont);
			if (_listeningTo == speaker)
				_listeningTo = null;
			if (interrupted || cont != null || speech.Replies == null || speech.Replies.Count == 0)
				return false;

			// The character the player controls answers with the player's choice (see Cursor).
			if (character == Session.Instance.ControlledCharacter && !speaker.IsControllableByPlayer())
			{
				_playerReplyTo = speech;
				_playerReplyToSpeaker = speaker;
				return true;
			}

			bool multipleOptions, multipleOptionsWithSamePriority;
			Speech reply = StoryManager.Instance.GetReply(character, speaker, speech, out multipleOptions, out multipleOptionsWithSamePriority);
			if (reply == null)
				return false;
			character.PushQueuedSpeech(reply, speaker);
			return true;
		}
		#endregion
	}
}
