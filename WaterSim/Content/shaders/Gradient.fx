// Subtracts the pressure gradient from the velocity (projection to divergence-free).
#include "Fluid.fxh"

texture xPressureTex;
texture xVelocityTex;

sampler PressureSampler = sampler_state { Texture = <xPressureTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float pL = tex2D(PressureSampler, uv - float2(xInvDim.x, 0)).r;
    float pR = tex2D(PressureSampler, uv + float2(xInvDim.x, 0)).r;
    float pT = tex2D(PressureSampler, uv - float2(0, xInvDim.y)).r;
    float pB = tex2D(PressureSampler, uv + float2(0, xInvDim.y)).r;
    float2 vel = tex2D(VelocitySampler, uv).xy - xHalfrdx * float2(pR - pL, pB - pT);
    return float4(vel, 0, 1);
}

technique Gradient
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
