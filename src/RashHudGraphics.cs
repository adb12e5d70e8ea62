/*
 * Builds a 320x72 cockpit HUD texture each frame. Build copies a background into a shared pixel
 * buffer, draws the timer, place, speed digits, odometer, tachometer bars, health bars, names and
 * an optional nitro count over it with fill and blit helpers, then uploads the buffer to one
 * reused texture. Sprite sheets are read in the constructor, and the gold symbol sheet only on
 * first need. Callers give positions from the top-left, while the buffer and the sheets are
 * indexed bottom row first, so each helper flips rows.
 */
using System; using UnityEngine; using UnityEngine.Rendering;
public sealed class RashHudGraphics
{
 const string WhiteChars="0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ .:-/", NameSymbolChars="0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/"; static readonly Color32 Black=new Color32(0,0,0,255), Dark=new Color32(0,36,36,255), Green=new Color32(0,255,0,255);
 readonly Color32[] background, pixels, white, green, digits, placeLabel, reels; Color32[] nameSymbols; readonly Texture2D output; public Texture2D Texture { get { return output; } }
 public RashHudGraphics(){ background=Read("hud_base"); white=Read("Hud/font_white"); green=Read("Hud/font_green"); reels=Read("Hud/odometer_reels"); digits=Read("Hud/speed_digits"); placeLabel=Read("Hud/place_label"); pixels=new Color32[320*72]; output=new Texture2D(320,72,TextureFormat.RGBA32,false){name="Live original cockpit",filterMode=FilterMode.Point};}
 /// <summary>
 /// When the texture is CPU-readable its pixels are returned directly. Otherwise it is copied
 /// through a temporary render texture and ReadPixels, then the previous active render texture is
 /// restored and the temporaries are freed.
 /// </summary>
 static Color32[] Read(string name){Texture2D source=Resources.Load<Texture2D>("RoadRash3/"+name); if(source.isReadable)return source.GetPixels32(); RenderTexture temporary=RenderTexture.GetTemporary(source.width,source.height,0,RenderTextureFormat.ARGB32), previous=RenderTexture.active; Graphics.Blit(source,temporary); RenderTexture.active=temporary; Texture2D copy=new Texture2D(source.width,source.height,TextureFormat.RGBA32,false); copy.ReadPixels(new Rect(0,0,source.width,source.height),0,0); copy.Apply(); Color32[] value=copy.GetPixels32(); RenderTexture.active=previous; RenderTexture.ReleaseTemporary(temporary); UnityEngine.Object.Destroy(copy); return value;}
 public Texture2D Build(float speed,float elapsed,int rank,float health,float bike,float miles,RashRaceState.Rival rival,int nitro=-1,bool boosting=false,string playerName="PLAYER A",float maxSpeed=58f)
 {
  // Resets the whole frame from the background, so the background sheet must hold at least 320*72
  // pixels.
  Array.Copy(background,pixels,pixels.Length);
  CompactNumber(string.Format("{0:00}:{1:00}",Mathf.FloorToInt(elapsed/60)%100,Mathf.FloorToInt(elapsed%60)),108,8,Green);
  RectFill(144,8,32,16,Black);
  rank=Mathf.Clamp(rank,1,16);
  // Only ranks 1 to 3 get their own suffix; every other clamped rank gets TH.
  string label=rank==1?"ST":rank==2?"ND":rank==3?"RD":"TH", place=rank+label;
  Text(place,144+(32-place.Length*8)/2,8,false);
  Blit(placeLabel,32,8,0,0,32,8,144,16);
  RectFill(142,30,36,16,Black);
  string mph=DisplayMph(speed,maxSpeed,elapsed).ToString("000");
  // Each character minus 48 is its digit, which picks a 12-pixel cell in the 120-wide digit strip.
  for(int i=0;i<3;i++) Blit(digits,120,16,(mph[i]-48)*12,0,12,16,142+i*12,30);
  RectFill(192,11,33,5,Dark); Bar(194,11,31,5,bike);
  Odometer(miles);
  RectFill(96,24,24,23,Black);
  float level=Mathf.Clamp01(speed/Mathf.Max(1f,maxSpeed))*8f; Color32 red=new Color32(255,36,0,255), darkRed=new Color32(73,0,0,255);
  for(int k=0;k<8;k++)
  {
   const int height=20; int x=97+k*3; Color32 off=k>=6?darkRed:Dark, on=k>=6?red:Green;
   RectFill(x,47-height,1,height,off);
   // A partly reached bar blends toward its lit colour. The lit height grows with k, from 3 pixels
   // at k=0 to 20 at k=7 (3+17).
   float fill=Mathf.Clamp01(level-k); int lit=Mathf.Min(height,3+Mathf.RoundToInt(k*2.4f));
   if(fill>0f) RectFill(x,47-lit,1,lit,Color32.Lerp(off,on,fill));
  }
  RectFill(1,41,86,22,Black); RectFill(233,41,86,22,Black);
  Bar(3,42,82,3,health); Bar(235,42,82,3,rival==null?0f:rival.Health);
  playerName=RashPlayerProfile.CleanName(playerName); PlayerName(playerName,3+(82-playerName.Length*8)/2,49);
  string rivalName=rival==null?"NO RIDER":rival.Name.ToUpperInvariant(); Text(rivalName,235+(82-rivalName.Length*8)/2,49,false);
  if(nitro>=0){RectFill(132,60,56,9,Black); Text((boosting?"BOOST ":"NITRO ")+nitro.ToString(),132,60,false);}
  output.SetPixels32(pixels); output.Apply(false);
  return output;
 }
 public static int DisplayMph(float speed,float maximum,float time)
 {
  int mph=Mathf.Clamp(Mathf.RoundToInt(speed*2.1f),0,999);
  // Near the maximum, the reading alternates every third of a second between the rounded top value
  // and one less; a maximum of 58 gives 122 and 121.
  if(maximum>0f&&speed>=maximum-0.05f&&speed<maximum+0.15f) mph=Mathf.Clamp(Mathf.RoundToInt(maximum*2.1f)-Mathf.FloorToInt(time*3f)%2,0,999);
  return mph;
 }
 void Odometer(float miles)
 {
  // Works in tenths, so 12.34 miles is 123.4 and the reels show 1, 2 and 3; the input is capped at
  // 99.9.
  float tenths=Mathf.Clamp(miles,0f,99.9f)*10f;
  for(int reel=0;reel<3;reel++)
  {
   float unit=reel==0?100f:reel==1?10f:1f; int whole=Mathf.FloorToInt(tenths/unit), digit=whole%10;
   // The last reel rolls by the fraction of a tenth. Higher reels roll only in the final unit
   // before they carry, so at 129.5 the middle reel is shifted half-way from 2 to 3.
   float roll=reel==2?tenths-Mathf.Floor(tenths):Mathf.Clamp01(tenths-whole*unit-(unit-1f)); int shift=Mathf.Min(7,Mathf.FloorToInt(roll*8f));
   for(int row=0;row<8;row++) for(int column=0;column<8;column++)
   {
    // Rows pushed past the top wrap to the next digit, which gives the rolling effect.
    int line=row-shift, shown=digit; if(line<0){line+=8;shown=(digit+1)%10;}
    pixels[(31-row)*320+200+reel*8+column]=reels[(7-line)*80+shown*8+column];
   }
  }
 }
 void PlayerName(string text,int x,int y)
 {
  foreach(char c in text)
  {
   // Characters outside the white font fall back to the gold symbol sheet, loaded on first use,
   // and are drawn as solid pixels; characters in neither set leave a blank 8-pixel cell.
   if(WhiteChars.IndexOf(c)>=0) Text(c.ToString(),x,y,false);
   else
   {
    if(nameSymbols==null) nameSymbols=Read("Menus/font_gold");
    int index=NameSymbolChars.IndexOf(c);
    if(index>=0) for(int row=0;row<8;row++) for(int column=0;column<8;column++) if(nameSymbols[(7-row)*NameSymbolChars.Length*8+index*8+column].a>0) RectFill(x+column,y+row,1,1,new Color32(219,255,255,255));
   }
   x+=8;
  }
 }
 void Text(string text,int x,int y,bool timer=false)
 {
  string chars=timer?"0123456789:":WhiteChars; Color32[] font=timer?green:white; int width=chars.Length*8;
  // Characters missing from the font still advance 8 pixels.
  foreach(char c in text.ToUpperInvariant()){int index=chars.IndexOf(c); if(index>=0) Blit(font,width,8,index*8,0,8,8,x,y); x+=8;}
 }
 void CompactNumber(string text,int centerX,int y,Color32 tint)
 {
  // Digits advance 6 pixels and everything else 3; the total width is used to centre the string on
  // centerX.
  int width=0; foreach(char c in text) width+=char.IsDigit(c)?6:3;
  int x=centerX-(width-1)/2;
  foreach(char c in text)
  {
   int glyph=c==':'?10:c-48, columns=c==':'?2:5;
   if(c=='.') RectFill(x,y+6,2,1,tint);
   else if(glyph>=0&&glyph<=10)
    for(int row=0;row<7;row++) for(int column=0;column<columns;column++)
    {
     // Glyphs are 8-pixel cells in the 88-wide green sheet; digits copy columns 2 to 6 and the
     // colon copies columns 3 and 4.
     int source=glyph*8+(c==':'?3:2)+column;
     if(green[(7-row)*88+source].a>0&&x+column>=0&&x+column<320&&y+row>=0&&y+row<72) pixels[(71-y-row)*320+x+column]=tint;
    }
   x+=char.IsDigit(c)?6:3;
  }
 }
 void Bar(int x,int y,int width,int height,float health)
 {
  RectFill(x,y,width,height,Dark);
  // The colour follows health thresholds (above 50 green, above 25 yellow, otherwise red), and the
  // fill width is health/100 of the bar.
  Color32 color=health>50f?Green:health>25f?new Color32(255,219,0,255):new Color32(255,36,0,255);
  RectFill(x,y,Mathf.RoundToInt(width*Mathf.Clamp01(health/100f)),height,color);
 }
 void RectFill(int x,int y,int width,int height,Color32 color)
 {
  // Pixels outside 320x72 are skipped, so shapes may overhang the edges.
  for(int row=y;row<y+height;row++) for(int column=x;column<x+width;column++) if(column>=0&&column<320&&row>=0&&row<72) pixels[(71-row)*320+column]=color;
 }
 void Blit(Color32[] source,int width,int height,int sx,int sy,int w,int h,int x,int y)
 {
  for(int row=0;row<h;row++) for(int column=0;column<w;column++)
  {
   int tx=x+column, ty=y+row;
   // Fully transparent source pixels are left out, so sprites overlay whatever is already drawn.
   if(tx>=0&&tx<320&&ty>=0&&ty<72){Color32 color=source[(height-1-sy-row)*width+sx+column]; if(color.a!=0) pixels[(71-ty)*320+tx]=color;}
  }
 }
 public void Dispose(){if(output)UnityEngine.Object.Destroy(output);}
}
