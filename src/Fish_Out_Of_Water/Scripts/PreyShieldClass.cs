/*
 * Shielded prey that can only be eaten once bites have knocked off all of its shield pieces.
 * RunTimeReset restores every head-pattern piece and builds a shuffled queue of piece indices. It
 * may strip some pieces at random, then puts piece 4 at the front of the queue. Each CanBeEaten
 * call outside a one-second cooldown plays a bite sound and pops up to two pieces, which tween
 * away. Once the queue is empty, the next call reports the prey as edible.
 */
using lib.utils;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PreyShieldClass : PreyBaseClass
{
    private int _lastBiten;
    private List<int> _shieldPieces = new List<int>();
    #region Head Pattern
    [SerializeField]
    private GameObject _headPatternGroup;
    [SerializeField]
    private List<EasyMonoBehaviour> _headPattern = new List<EasyMonoBehaviour>();
    /// <summary>
    /// Filled once, by the first instance to initialise, and shared by every PreyShieldClass.
    /// RunTimeReset indexes it in step with _headPattern.
    /// </summary>
    private static List<Vector3> _headPatternStartPositions;
    private delegate void HeadPatternCompleteDelegate(EasyMonoBehaviour headPattern);
    #endregion

    public override void Initialise(PondClass inPond, int inType, JSONNode inData)
    {
        if(null == _headPatternStartPositions)
        {
            _headPatternStartPositions = new List<Vector3>();
            int length = _headPattern.Count;
            for(int i = 0; i < length; ++i)
            {
                Vector3 position = _headPattern[i].transform.localPosition;
                _headPatternStartPositions.Add(new Vector3(position.x, position.y, position.z));
            }
        }

        base.Initialise(inPond, inType, inData);
    }

    override protected void RunTimeReset()
    {
        base.RunTimeReset();

        // Tweened pieces were reparented and faded, so each piece is put back under the group at
        // its stored position, opaque, unrotated and active.
        int length = _headPattern.Count;
        for(int i = 0; i < length; ++i)
        {
            var item = _headPattern[i];
            item.transform.SetParent(_headPatternGroup.transform);
            item.x = _headPatternStartPositions[i].x;
            item.y = _headPatternStartPositions[i].y;
            item.z = _headPatternStartPositions[i].z;
            item.alpha = 1;
            item.transform.localEulerAngles = Vector3.zero;
            item.gameObject.SetActive(true);
        }

        _shieldPieces.Clear();
        for(int i = 0; i < 4; ++i)
        {
            _shieldPieces.Add(i);
        }

        Common.ShuffleList(_shieldPieces);

        // Each check strips two shuffled pieces with 30% odds and no tween, so a spawn keeps 4, 2
        // or 0 of them.
        if(Random.value < 0.3f)
        {
            RemoveShield(false);
        }
        if(Random.value < 0.3f)
        {
            RemoveShield(false);
        }

        // Piece 4 always breaks first, so the queue holds 5, 3 or 1 entries: three, two or one
        // bites before the prey becomes edible.
        _shieldPieces.Insert(0, 4);

        InitialBehavior(5.24646f);
    }

    /// <summary>
    /// Pops up to two indices from the front of the queue. With one left only that one goes, and
    /// with none nothing happens. When tweening, the piece is shown again and moved under the
    /// prey's parent so it stops following the prey. It then drifts for 3 seconds while fading out.
    /// </summary>
    private void RemoveShield(bool inShouldTween = true)
    {
        for(int i = 0; i < 2; ++i)
        {
            if(_shieldPieces.Count > 0)
            {
                int shieldToRemove = _shieldPieces[0];
                _shieldPieces.RemoveAt(0);
                _headPattern[shieldToRemove].gameObject.SetActive(false);
                if(inShouldTween)
                {
                    var target = _headPattern[shieldToRemove];
                    target.gameObject.SetActive(true);
                    target.transform.parent = this.transform.parent;
                    var tween = new Tween(target, 3f, lib.utils.Common.Transitions.LINEAR, true);
                    tween.fadeTo(0);
                    // One sine value drives both axes, so the piece moves diagonally by -50 to 50
                    // units; e.g. a sine of 0.5 adds 25 to both x and y.
                    float sine = Mathf.Sin(Random.value * Mathf.PI * 2);
                    tween.moveTo(x + sine * 50f, y + sine * 50f);
                    tween.OnCompleteArgs = new object[] { target };
                    tween.OnComplete += RemoveShieldHandler;
                    tween.Activate();
                }
            }
        }
    }

    void RemoveShieldHandler(object sender, System.EventArgs e)
    {
        var tween = sender as Tween;
        if(tween != null && tween.OnCompleteArgs != null)
        {
            var args = tween.OnCompleteArgs;
            HideHeadPatternPiece((EasyMonoBehaviour)args[0]);
        }
    }

    private void HideHeadPatternPiece(EasyMonoBehaviour target)
    {
        target.gameObject.SetActive(false);
    }

    public override bool CanBeEaten(FishControlClass inPredator)
    {
        // Times are in milliseconds of unscaled time; a bite at 12000 ms blocks further bites
        // until 13000 ms.
        if (Time.unscaledTime * 1000 < _lastBiten + 1000)
        {
            // Don't do anything if it's still cooling down.
            return false;
        }

        if(null != _shieldPieces && 0 == _shieldPieces.Count)
        {
            // No shield left. Can be eaten now
            return true;
        }
        else
        {
            // The integer Random.Range excludes its upper bound, so the sound key is "1" to "6".
            AudioClass.Play((Random.Range(1, 7)).ToString());
            RemoveShield();
            _lastBiten = (int)(Time.unscaledTime * 1000);

            if (inPredator is PlayerFishClass)
            {
                (inPredator as PlayerFishClass).PlayBiteAnimation();
            }

            return false;
        }
    }

    override public void FrameRender()
    {
        if(_animation != null)
        {
            if(_status == 0)
            {
                _animation["ShieldfishAnimation"].speed = 1.0f;
            }
            else if(_status == 1)
            {
                _animation["ShieldfishAnimation"].speed = _attributes.speed_fast / _attributes.speed_normal;
            }
            else
            {
                _animation["ShieldfishAnimation"].speed = _attributes.speed_fastest / _attributes.speed_normal;
            }
        }

        base.FrameRender();
    }
}
