using UnityEngine;

using lib.utils;

/// <summary>
/// One-dimensional move to mD1 in two constant-acceleration phases that meet at mD0+mDM with speed
/// mVM. mA is treated as a magnitude; direction comes from mAccelerationSign.
/// </summary>
public class AcceleratorClass {
  private const float DEFAULT_ACCELERATION = 1f;
  
  float mD0;//Начальное положение (x1)
  float mV0;
  float mD1;//Конечное положение (x2)
  float mD; //Текущее положение
  float mA; //Ускорение
  float mAccelerationSign;

  int mStartTime;
  float mT; //Время перехода
  float mTM; //Время в течении, к-рого происходит перемещение с ускорением
  float mVM; //Максимальная скорость
  float mDM; //Максимальное положение x3 = x2 + sign*DM

  float mV; //Текущая скорость	

  float mDefaultAcceleration = DEFAULT_ACCELERATION;
  bool _arrived = true;

  public AcceleratorClass(float inDefaultAcceleration = DEFAULT_ACCELERATION) {
    mDefaultAcceleration = inDefaultAcceleration;
  }
  
  /// <summary>
  /// Restarts to initial state. Only default acceleration preserved.
  /// </summary>
  public void RunTimeReset() {
    mD0 = mV0 = mD1 = mD = mA = mT = mTM = mVM = mDM = mV = mAccelerationSign = 0f;
    _arrived = true;
  }
  public float FrameUpdate() {
    if ((mD == mD1) && (mV == 0)) { //just arrived or idle from start
      if (_arrived == false) { //just arrived
        _arrived = true;
      }
    } else {
      _arrived = false;
      int t = Common.getTimer();
      float dt = (t - mStartTime) / 1000f; //время, прошедшее с начала движения s
      // A negative dt means the start delay has not elapsed; the position is held until then.
      if ((dt >= 0.0) && (mA != 0.0)) { //время задержки прошло, действует ускорение
        float d;
        // Snapping to exactly mD1 with zero speed lets the equality test above report idle from
        // the next frame on.
        if (dt >= mT) { //Модель закончила работу стоим
          d = mD1;
          mV = 0f;
          mA = 0f;
        } else if (dt <= mTM) {
          d = mD0 + mV0 * dt + mAccelerationSign * mA * (dt * dt) / 2f;
          mV = mV0 + mAccelerationSign * mA * dt;
        } else {
          float dt1;
          dt1 = dt - mTM;
          d = mD0 + mDM + mVM * dt1 + 0.5f * (-mAccelerationSign * mA) * dt1 * dt1;
          mV = mVM + -mAccelerationSign * mA * dt1;
        }

        mD = d;
      }
    }
    return mD;
  }
  
  public float LastValue {
    get {
      return mD;
    }
    set {
      mD = value;
      // Start equals destination, so the duration is zero and the next FrameUpdate stops at this
      // value.
      Setup(mD, mD, mV, mDefaultAcceleration);
    }
  }
  
  public float DefaultAcceleration {
    get {
      return mDefaultAcceleration;
    }
    set {
      mDefaultAcceleration = value;
    }
  }
  
  public float Destination {
    get {
      return mD1;
    }
  }

  public void SetNewDestination(float inX1) {
    Setup(inX1, mD, mV, mDefaultAcceleration);
  }
  /// <summary>
  /// Initializes derived class with new LastValue as specified in passed parameter.
  /// </summary>
  /// <param name="inX1">Destination to reach with default acceleration</param>
  public void JumpTo(float inX1) {
    mD = inX1;
    mV = 0f;
    Setup(inX1, inX1, mV, mDefaultAcceleration);
  }

  /// <summary>
  /// Advanced alternative to SetNewDestination() and JumpTo()
  /// </summary>
  /// <param name="inX1"></param>
  /// <param name="inX0"></param>
  /// <param name="inV0">Initial velocity</param>
  /// <param name="inA">Acceleration</param>
  /// <param name="inDelayMillisecs"></param>
  public void Setup(float inX1, float inX0, float inV0, float inA, int inDelayMillisecs = 0) {
    mD0 = inX0;
    mD = mD0;
    mV0 = inV0;
    mV = mV0;
    mD1 = inX1;
    mA = inA;

    // A delay puts the start time in the future.
    mStartTime = Common.getTimer() + inDelayMillisecs;
    float totalDistance = mD1 - mD0;

    //sign is +/-1, direction sign
    float sign = 0f;
    mAccelerationSign = 0f;
    if (totalDistance != 0) {
      sign = totalDistance / Mathf.Abs(totalDistance);
    }

    //time to complete moving
    mT = 0f;
    //time to check acceleration sign
    mTM = 0f;

    mVM = 0f;
    mDM = 0f;

    bool isMovingTowardsTarget = (((mV0 > 0) && (sign > 0)) || ((mV0 < 0) && (sign < 0)));
    if (totalDistance == 0) {
      //no setup at all, call me doctor (possessing is already attached to proper position, and check the Update function)
    } else if (mV0 == 0) { //if the object has velocity = 0 in the beginning of the curve, it will accelerate to the end
      // From rest the time splits evenly between accelerating and braking. Example: distance 8,
      // a=2 gives mTM=2 s, mT=4 s, mVM=4, mDM=4.
      mTM = Mathf.Sqrt(Mathf.Abs(totalDistance / mA));
      mT = mTM * 2;
      mAccelerationSign = sign;
      mVM = mV0 + mAccelerationSign * mA * mTM;
      mDM = totalDistance / 2;
    } else if ((isMovingTowardsTarget == true) && (Mathf.Abs(mV0) <= Mathf.Sqrt(2 * mA * Mathf.Abs(totalDistance)))) { //going too slow
      // Signed distance needed to brake from v0 to zero. What remains of the distance is split
      // evenly between speeding up further and braking.
      float deltaT = sign*(mV0 * mV0) / (2 * mA);
      mAccelerationSign = sign;
      
      float deltaD = totalDistance - deltaT;
      mDM = deltaD / 2;
      // Signed square of the peak speed; the next line takes the root and restores the sign.
      float sqr = mV0 * Mathf.Abs(mV0) + 2*mA*mDM;
      mVM = (sqr / Mathf.Abs(sqr))*Mathf.Sqrt(Mathf.Abs(sqr));
      mTM = Mathf.Abs(mVM - mV0) / mA;
      float t1 = Mathf.Abs(mVM) / mA;
      mT = mTM + t1;
    } else { //decelerating
      // Moving away or too fast to stop in time, so the first phase accelerates against v0.
      // Example: v0=3, a=1, distance=2 gives stop distance 4.5, mDM=3.25, mVM≈-1.58, mT≈6.16 s,
      // ending exactly at 2.
      mAccelerationSign = -mV0 / Mathf.Abs(mV0);
      float t0 = Mathf.Abs(mV0) / mA; // время замедления
      float deltaD = mV0 * t0 * 0.5f;
      float deltaT = totalDistance - deltaD;
      float halfDelta = deltaT * 0.5f;
      mDM = deltaD + halfDelta;
      // The target is exactly at the stopping point, so the move ends when the velocity reaches
      // zero.
      if (halfDelta == 0) {
        mVM = 0f;
      } else {
        mVM = halfDelta / Mathf.Abs(halfDelta) * Mathf.Sqrt(Mathf.Abs(2 * mA * (deltaT / 2)));
      }
      mTM = Mathf.Abs(mVM - mV0) / mA;
      float t1 = Mathf.Abs(mVM) / mA;
      mT = mTM + t1;
    }
  }
  public float TimeFromSetupToDestination {
    get {
      return mT;
    }
  }
}
