/*
 * Base for panels that remove themselves: when fade-in completes, the panel marks itself extended
 * and starts fading out after 5 seconds, and it destroys itself once minimised. On reset, a panel
 * still waiting to fade in is kept, one fading in gets the base reset, and any other is destroyed.
 */
using UnityEngine;


	public class InfoPanelNonPersistentClass : InfoPanelClass
	{
		const float					DESTROY_DELAY				= 5f;       // seconds

        protected override void OnCompleteMinimiseHandler(System.Object sender, System.EventArgs e)
		{
			base.OnCompleteMinimiseHandler( sender, e );
            DestroyInfoPanel();
		}


        protected override void OnCompleteFadeInHandler(System.Object sender, System.EventArgs e)
        {    
            // The base fade-in handler is not called; the panel moves straight to Extended before
            // fading out.
            CurrentTransitionState = TransitionState.Extended;

            StartFadingOut(DESTROY_DELAY);            
        }


        public override void ResetPanel()
        {
            if( CurrentTransitionState != TransitionState.WaitingToFadeIn )
            {
                if( CurrentTransitionState == TransitionState.FadingIn )
				{
					base.ResetPanel();
                }
				else
				{
                    DestroyInfoPanel();
                }
            }
        }
	}
