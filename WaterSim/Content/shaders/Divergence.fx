// Computes the divergence of the velocity field into .r.
#include "Fluid.fxh"

texture xVelocityTex;

sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 wL = tex2D(VelocitySampler, uv - float2(xInvDim.x, 0)).xy;
    float2 wR = tex2D(VelocitySampler, uv + float2(xInvDim.x, 0)).xy;
    float2 wT = tex2D(VelocitySampler, uv - float2(0, xInvDim.y)).xy;
    float2 wB = tex2D(VelocitySampler, uv + float2(0, xInvDim.y)).xy;
    return float4(xHalfrdx * ((wR.x - wL.x) + (wB.y - wT.y)), 0, 0, 1);
}

technique Divergence
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
