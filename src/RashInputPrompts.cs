/*
 * Produces on-screen button labels and help text for one input family and control scheme. Select,
 * Back, Gas and Brake can be replaced by custom strings passed to the constructor. Footers,
 * control sheets and rewritten prompts are built from those four labels, so an override carries
 * into them; Pause and Move ignore overrides.
 */
using UnityEngine;
public sealed class RashInputPrompts
{
 public readonly RashInputFamily Family; public readonly RashControlScheme Scheme; readonly string customSelect, customBack, customGas, customBrake;
 public RashInputPrompts(RashInputFamily family,RashControlScheme scheme=RashControlScheme.Modern,string select=null,string back=null,string gas=null,string brake=null){Family=family;Scheme=scheme;customSelect=select;customBack=back;customGas=gas;customBrake=brake;}
 /// <summary>
 /// In each label chain, a family not matched earlier falls to the final branch; for Select that is
 /// A.
 /// </summary>
 public string Select=>customSelect??(Family==RashInputFamily.Keyboard?"A / ENTER":Family==RashInputFamily.PlayStation?"X":"A");
 public string Back=>customBack??(Family==RashInputFamily.Keyboard?"D / ESC":Family==RashInputFamily.PlayStation?"O":Family==RashInputFamily.Genesis?"C":"B");
 /// <summary>
 /// The Classic scheme moves gas and brake to face buttons on PlayStation and on the final-branch
 /// families, while Keyboard and Genesis ignore the scheme.
 /// </summary>
 public string Gas=>customGas??(Family==RashInputFamily.Keyboard?"S":Family==RashInputFamily.PlayStation?(Scheme==RashControlScheme.Classic?"X":"R2"):Family==RashInputFamily.Genesis?"B":Scheme==RashControlScheme.Classic?"A":"RT");
 public string Brake=>customBrake??(Family==RashInputFamily.Keyboard?"A":Family==RashInputFamily.PlayStation?(Scheme==RashControlScheme.Classic?"SQUARE":"L2"):Family==RashInputFamily.Genesis?"A":Scheme==RashControlScheme.Classic?"X":"LT");
 /// <summary>
 /// Attack shares the Back label, including a custom one, except on keyboard, where it is D.
 /// </summary>
 public string Attack=>Family==RashInputFamily.Keyboard?"D":Back;
 public string Pause=>Family==RashInputFamily.Keyboard?"ENTER / P":Family==RashInputFamily.PlayStation?"OPTIONS":Family==RashInputFamily.Genesis?"START":"MENU";
 public string Move=>Family==RashInputFamily.Keyboard?"ARROWS":"STICK / D PAD";
 public string Footer=>Select+" SELECT  "+Back+" BACK";
 /// <summary>
 /// Repeats Back's choice but uses the short keyboard label D without ESC; a custom Back still
 /// takes priority.
 /// </summary>
 public string ExitHint=>(customBack??(Family==RashInputFamily.Keyboard?"D":Family==RashInputFamily.PlayStation?"O":Family==RashInputFamily.Genesis?"C":"B"))+" - EXIT";
 public string MainFooter=>Select+" SELECT  "+ExitHint;
 public string Continue=>"PRESS "+Select+" TO CONTINUE";
 /// <summary>
 /// Only Xbox and PlayStation get the scheme-specific lists; any other family gets this generic
 /// sheet, titled with its enum name.
 /// </summary>
 public string[] Controls=>Family==RashInputFamily.Xbox||Family==RashInputFamily.PlayStation?(Scheme==RashControlScheme.Classic?ClassicControls:ModernControls):new[]{Family.ToString().ToUpperInvariant()+" CONTROLS",Move+"     MOVE",Brake+" BRAKE  "+Gas+" GAS  "+Attack+" ATTACK",Select+" SELECT  "+Back+" BACK",Pause+"     PAUSE / RESUME","DOWN + ATTACK KICK","UP + ATTACK BACKHAND / READY WEAPON",Family==RashInputFamily.Keyboard?"UP + ENTER CYCLE WEAPONS":"UP + START CYCLE WEAPONS","DOUBLE TAP GAS: EQUIPPED NITRO","F1 CONTROLS   F2 HIDE PAUSE","F4 DISPLAY MODE   F5 USB SETUP","ALT+ENTER / F6 WINDOW MODE","KEYBOARD A / S / D STILL AVAILABLE","END MOVIE / COMMENT: "+Select};
 string[] ClassicControls=> new[]{"CLASSIC CONTROLS","STICK / D PAD     STEER",Gas+" ACCELERATE  "+Brake+" BRAKE",Attack+" PUNCH / USE WEAPON","UP + ATTACK BACKHAND / ALTERNATE","DOWN + ATTACK KICK","UP + START CYCLE WEAPONS","DOUBLE TAP GAS: EQUIPPED NITRO",Footer,Pause+" PAUSE / RESUME","F1 CONTROLS   F2 HIDE PAUSE","F4 DISPLAY MODE   F5 CUSTOM SETUP","ALT+ENTER / F6 WINDOW MODE","KEYBOARD A / S / D STILL AVAILABLE"};
 /// <summary>
 /// Shoulder, face and view labels are spelled out as PlayStation versus every other family, not
 /// taken from the custom overrides.
 /// </summary>
 string[] ModernControls=> new[]{Family.ToString().ToUpperInvariant()+" CONTROLS","STICK / D PAD     MOVE",Gas+" GAS  "+Brake+" BRAKE",Attack+" NORMAL ATTACK",(Family==RashInputFamily.PlayStation?"TRIANGLE":"Y")+" BACKHAND / ALTERNATE ATTACK",Select+" KICK  "+(Family==RashInputFamily.PlayStation?"SQUARE":"X")+" NITRO WITH GAS",(Family==RashInputFamily.PlayStation?"L1":"LB")+" MIDDLE FINGER  "+(Family==RashInputFamily.PlayStation?"R1":"RB")+" HORN",(Family==RashInputFamily.PlayStation?"SHARE / CREATE":"VIEW / SELECT")+" GRAPHICS MODE",Footer,Pause+" PAUSE / RESUME","UP / DOWN + ATTACK STILL WORK","HOLD UPPER / KICK; RELEASE STRIKES","R3 CYCLE WEAPONS; DIRECTIONS WALK","F1 CONTROLS   F2 HIDE PAUSE","F4 DISPLAY MODE   F5 USB SETUP","ALT+ENTER / F6 WINDOW MODE","KEYBOARD A / S / D STILL AVAILABLE"};
 /// <summary>
 /// Maps fixed prompt strings to the current labels by exact, case-sensitive match. Any other text
 /// comes back unchanged, so callers can pass every prompt through it.
 /// </summary>
 public string Rewrite(string text)
 {
  switch(text)
  {
   case "ATTACK / ESC RETURN": return Back+" RETURN";
   case "ATTACK / ESC CANCEL": return Back+" CANCEL";
   case "BRAKE / START YES   ATTACK BACK": return Select+" YES  "+Back+" BACK";
   // Several older footer texts all map to the same Select/Back footer.
   case "BRAKE / START SELECT  ATTACK BACK": case "BRAKE SELECT  ATTACK BACK": case "BRAKE / START SELECT  ATTACK / ESC BACK": case "BRAKE / START / ATTACK / ESC BACK": return Footer;
   case "BRAKE / START SAVE NAME": return Select+" SAVE NAME";
   case "PRESS START TO CONTINUE": return Continue;
   case "BRAKE CONFIRM  ATTACK RESUME": return Select+" CONFIRM  "+Back+" RESUME";
   case "UP / DOWN SELECT": return (Family==RashInputFamily.Keyboard?"UP / DOWN":"STICK / D PAD")+" SELECT";
   case "LEFT / RIGHT BROWSE": return (Family==RashInputFamily.Keyboard?"LEFT / RIGHT":"STICK / D PAD")+" BROWSE";
   default: return text;
  }
 }
}
