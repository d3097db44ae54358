// One Jacobi iteration for the Poisson (pressure) or diffusion (velocity) equation, masked by water.
#include "Fluid.fxh"

texture xSolutionTex;
texture xConstantTex;
texture xWaterTex;
float xAlpha;
float xRBeta;

sampler SolutionSampler = sampler_state { Texture = <xSolutionTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler ConstantSampler = sampler_state { Texture = <xConstantTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler WaterSampler = sampler_state { Texture = <xWaterTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float4 xL = tex2D(SolutionSampler, uv - float2(xInvDim.x, 0));
    float4 xR = tex2D(SolutionSampler, uv + float2(xInvDim.x, 0));
    float4 xT = tex2D(SolutionSampler, uv - float2(0, xInvDim.y));
    float4 xB = tex2D(SolutionSampler, uv + float2(0, xInvDim.y));
    float4 b = tex2D(ConstantSampler, uv);
    return (xL + xR + xT + xB + xAlpha * b) * xRBeta * tex2D(WaterSampler, uv).r;
}

technique Jacobi
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
