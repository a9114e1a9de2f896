// An angel fish: swims calmly with its normal animation and plays its faster one once it sees the koi.
public class PreyAngelClass : PreyBaseClass
{
	private static string _defaultAnimationName = "AngelfishAnimation";
	private static string _fastAnimationName = "AngelfishAnimationFast";

	private string _playing;

	protected virtual string defaultAnimationName
	{
		get { return _defaultAnimationName; }
	}

	protected virtual string fastAnimationName
	{
		get { return _fastAnimationName; }
	}

	protected override void RunTimeReset()
	{
		base.RunTimeReset();
		InitialBehavior(5.24646f);
	}

	public override void FrameRender()
	{
		if (_animation != null)
		{
			string wanted = _status == NORMAL ? defaultAnimationName : fastAnimationName;
			if (_playing != wanted)
			{
				_playing = wanted;
				_animation.Play(wanted);
			}
		}
		base.FrameRender();
	}
}
