/*
 * While riding, calls play(false) on takeoff and play(true) on landing; otherwise it clears the
 * state.
 */
using System;

public sealed class RashJumpAudio
{
 bool airborne;
 public void Reset(){airborne=false;}
 public void Step(bool airborneNow,bool riding,Action<bool> play)
 {
  if(!riding)
  {
   airborne=false;
   return;
  }
  if(airborneNow!=airborne) play(!airborneNow);
  airborne=airborneNow;
 }
}
