Shader "RoadRash3/Display/RashDisplayFilter"
{
    // Drawn over the finished frame with Graphics.DrawTexture and blended onto it. _Mode: 0 normal,
    // 1 CRT filter (scanlines on the 448 logical rows), 2 interlaced (every other row darkened).
    // _LogicalSize: 796, 448, 1/796, 1/448.
    Properties
    {
        _MainTex ("Texture", 2D) = "white" {}
        _Mode ("Mode", Float) = 0
        _LogicalSize ("Logical size", Vector) = (796, 448, 0.0012563, 0.0022321)
    }
    SubShader
    {
        Tags { "Queue" = "Overlay" "RenderType" = "Transparent" }
        Cull Off ZWrite Off ZTest Always
        Blend SrcAlpha OneMinusSrcAlpha
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"
            float _Mode;
            float4 _LogicalSize;
            fixed4 frag(v2f_img i) : SV_Target
            {
                float rows = i.uv.y * _LogicalSize.y;
                if (_Mode < 0.5) return fixed4(0, 0, 0, 0);
                // CRT: each logical row darkens towards its edges.
                if (_Mode < 1.5) return fixed4(0, 0, 0, 0.45 * abs(frac(rows) * 2 - 1));
                return fixed4(0, 0, 0, fmod(floor(rows), 2) * 0.5);
            }
            ENDCG
        }
    }
}
