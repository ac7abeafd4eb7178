using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Says a speech to the goal's target (or to nobody): the character speaks, the listener is
	/// told it is being spoken to, continuations are spoken on, and when the speech is over the
	/// listener says whether it will reply (ListenerWillReply). Finishes when the speech does.
	/// </summary>
	public class SpeakToTarget : AnimationGoal, ISpeechGoal
	{
		/// <summary>
		/// A speech heard out of range only turns the speaker to listeners within this distance.
		/// </summary>
		public static int MaxFaceTargetDist = 8;

		public Speech Speech;
		public int SpeechParam;
		/// <summary>
		/// The text the character said, as shown in its speech bubble.
		/// </summary>
		public string SpeechText;
		public bool ListenerWillReply;
		/// <summary>
		/// The speech was actually started.
		/// </summary>
		public bool WasSaid;
		bool _speaking;

		public SpeakToTarget()
		{
		}

		public SpeakToTarget(Speech speech)
			: base(Animation.Idle1, Animation.CarryEquipment)
		{
			this.Speech = speech;
		}

		public override GoalType GetGoalType()
		{
			return GoalType.SpeakToTarget;
		}

		public override void Reflect(Reflector reflector, Character character)
		{
			base.Reflect(reflector, character);
			reflector.Add(ref this.Speech);
			reflector.Add(ref this.SpeechParam);
			reflector.Add(ref this.SpeechText);
			reflector.Add(ref this.ListenerWillReply);
			reflector.Add(ref this.WasSaid);
			reflector.Add(ref _speaking);
		}

		public Speech GetSpeech()
		{
			return this.Speech;
		}

		public override int OnlyFaceTargetIfInRange()
		{
			return this.Speech != null && this.Speech.CanTalkOutOfRange ? MaxFaceTargetDist : 0;
		}

		public override void OnActivate(Character character, Goal parent)
		{
			base.OnActivate(character, parent);
			this.ListenerWillReply = false;
			this.WasSaid = false;
			_speaking = false;
			if (this.Speech == null || !StartSpeech(character))
				this.Finished = true;
		}

		public override void OnDeactivate(Character character, Goal parent)
		{
			// Cut short (for example by panic): the speech is interrupted.
			bool wasSpeaking = _speaking;
			_speaking = false;
			if (wasSpeaking && character.Speaking == this.Speech)
				character.OnSpeechFinished(true);
			base.OnDeactivate(character, parent);
		}

		bool StartSpeech(Character character)
		{
			Character listener = GetTargetCharacter();
			if (!character.Speak(this.Speech, listener, this.SpeechParam))
				return false;
			_speaking = true;
			this.WasSaid = true;
			this.SpeechText = character.SpeakingText;
			character.RememberSpokenSpeech(this.Speech, listener);
			if (listener != null)
				listener.OnSpokenToStarted(character, this.Speech);
			return true;
		}

		public override void Update(Character character, Goal parent)
		{
			base.Update(character, parent);
			// Another speech took over without this one being reported finished.
			if (_speaking && character.Speaking != this.Speech)
			{
				_speaking = false;
				this.Finished = true;
			}
		}

		/// <summary>
		/// The speech decides when this goal ends, not the idle animation.
		/// </summary>
		public override void OnAnimationFinished(Character character, Goal parent)
		{
		}

		public override void OnSpeechFinished(Character character, Goal parent, Speech speech, bool interrupted, Speech cont)
		{
			if (!_speaking || speech != this.Speech)
				return;
			_speaking = false;

			OnSpeechFinishedEx(character, parent, interrupted, ref cont);
			if (!interrupted && cont != null)
			{
				// Go on talking; a subclass may have chosen the continuation and its parameter.
				if (cont != this.Speech)
					this.SpeechParam = 0;
				this.Speech = cont;
				if (StartSpeech(character))
					return;
			}

			// The listener is always told, so it stops listening even when the speech was cut off.
			Character listener = GetTargetCharacter();
			bool willReply = listener != null && listener.OnSpokenToFinished(character, speech, interrupted, null);
			this.ListenerWillReply = !interrupted && willReply;
			this.Finished = true;
		}

		/// <summary>
		/// Lets a subclass pick what to say next (cont) when a speech ends.
		/// </summary>
		public virtual void OnSpeechFinishedEx(Character character, Goal parent, bool interrupted, ref Speech cont)
		{
		}
	}
}
