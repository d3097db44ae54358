// Vorticity confinement: pass 0 computes the curl, pass 1 adds the confinement force to the velocity.
#include "Fluid.fxh"

float xDt;
float xVortScale;
texture xVelocityTex;
texture xVorticityTex;

sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler VorticitySampler = sampler_state { Texture = <xVorticityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 CurlPS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 wL = tex2D(VelocitySampler, uv - float2(xInvDim.x, 0)).xy;
    float2 wR = tex2D(VelocitySampler, uv + float2(xInvDim.x, 0)).xy;
    float2 wT = tex2D(VelocitySampler, uv - float2(0, xInvDim.y)).xy;
    float2 wB = tex2D(VelocitySampler, uv + float2(0, xInvDim.y)).xy;
    return float4(xHalfrdx * ((wR.y - wL.y) - (wB.x - wT.x)), 0, 0, 1);
}

float4 ForcePS(float2 uv : TEXCOORD0) : COLOR0
{
    float cL = tex2D(VorticitySampler, uv - float2(xInvDim.x, 0)).r;
    float cR = tex2D(VorticitySampler, uv + float2(xInvDim.x, 0)).r;
    float cT = tex2D(VorticitySampler, uv - float2(0, xInvDim.y)).r;
    float cB = tex2D(VorticitySampler, uv + float2(0, xInvDim.y)).r;
    float curl = tex2D(VorticitySampler, uv).r;
    float2 eta = xHalfrdx * float2(abs(cR) - abs(cL), abs(cB) - abs(cT));
    float2 n = eta / (length(eta) + 1e-5);
    float2 force = xVortScale * curl * float2(n.y, -n.x);
    return float4(tex2D(VelocitySampler, uv).xy + xDt * force, 0, 1);
}

technique Vorticity
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 CurlPS();
    }
    pass P1
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 ForcePS();
    }
}
