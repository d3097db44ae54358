// Semi-Lagrangian advection: traces each texel back along the velocity and fetches the field there.
#include "Fluid.fxh"

float xRDX;
float xDt;
texture xAdvectTex;
texture xVelocityTex;

sampler AdvectSampler = sampler_state { Texture = <xAdvectTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 pos = uv - xDt * xRDX * tex2D(VelocitySampler, uv).xy * xInvDim;
    return SampleBilinear(AdvectSampler, pos);
}

technique Advect
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
