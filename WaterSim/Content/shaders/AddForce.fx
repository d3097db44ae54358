// Adds a Gaussian force splat at xImpulsePos to the velocity, masked by water.
#include "Fluid.fxh"

texture xWaterTex;
float xImpulseRadius;
float xDt;
texture xVelocityTex;
float2 xImpulsePos;
float2 xForce;

sampler WaterSampler = sampler_state { Texture = <xWaterTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };
sampler VelocitySampler = sampler_state { Texture = <xVelocityTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float2 d = uv - xImpulsePos;
    float splat = exp(-dot(d, d) / xImpulseRadius);
    float2 vel = tex2D(VelocitySampler, uv).xy + xForce * xDt * splat * tex2D(WaterSampler, uv).r;
    return float4(vel, 0, 1);
}

technique AddForce
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
