// Adds a Gaussian splat of xInkColor at xImpulsePos to the ink.
#include "Fluid.fxh"

float xImpulseRadius;
texture xOldInkTex;
float2 xImpulsePos;
float4 xInkColor;

sampler OldInkSampler = sampler_state { Texture = <xOldInkTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 d = uv - xImpulsePos;
    float splat = exp(-dot(d, d) / xImpulseRadius);
    return float4(saturate(tex2D(OldInkSampler, uv).rgb + xInkColor.rgb * splat), 1);
}

technique AddInk
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
