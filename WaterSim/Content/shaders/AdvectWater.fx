// Advects the water field (.r) and blends it with the current value by xBeta.
#include "Fluid.fxh"

float xDt;
float xBeta;
texture xAdvectTex;
texture xVelocityTex;

sampler AdvectSampler = sampler_state { Texture = <xAdvectTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 pos = uv - xDt * tex2D(VelocitySampler, uv).xy * xInvDim;
    float water = lerp(tex2D(AdvectSampler, uv).r, SampleBilinear(AdvectSampler, pos).r, xBeta);
    return float4(water, water, water, 1);
}

technique AdvectWater
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
